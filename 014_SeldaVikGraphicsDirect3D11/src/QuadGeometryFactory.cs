/*
 * Turns procedurally built quad meshes into GPU geometry. Each Create method borrows a
 * QuadGeometryAppender from a pool, lets a geometry builder push vertices and faces into it
 * through callbacks, converts it with FromAppender, and returns the appender to the pool.
 * FromAppender uploads the position, normal and texture-coordinate arrays plus the index array as
 * immutable buffers. It hands the caller a disposer for those four buffers.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Graphics.Geometry.Quads;

using SharpDX;


namespace SeldaVik.Graphics.Direct3D11
{
    public class QuadGeometryFactory
    {
        private ManagedObjectPool<QuadGeometryAppender> appenderPool;
        private Direct3D11GraphicsDevice graphicsDevice;

        public QuadGeometryFactory(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Throws for a null device; the exception names the parameter "device".
            if (graphicsDevice == null) throw new ArgumentNullException("device");

            this.graphicsDevice = graphicsDevice;
            // The pool is given app.Reset() as its reset action.
            this.appenderPool = ManagedObjectPool<QuadGeometryAppender>.CreateNew<QuadGeometryAppender>((app) => app.Reset(), 4);
        }

        /// <summary>
        /// Appenders taken here must go back through ReleaseAppender so the pool can reuse them.
        /// </summary>
        public QuadGeometryAppender AcquireAppender()
        {
            return appenderPool.Acquire();
        }

        public void ReleaseAppender(QuadGeometryAppender appender)
        {
            appenderPool.Recycle(appender);
        }

        /// <summary>
        /// The caller owns resourceDisposer, which disposes the four buffers created here.
        /// </summary>
        public QuadGeometry FromAppender(QuadGeometryAppender geometryAppender, out IDisposable resourceDisposer)
        {
            // 1. Create POSITION, PS_NORMAL, PS_TEXCOORD
            ImmutableVertexBuffer positionBuffer;
            ImmutableVertexBuffer normalBuffer;
            ImmutableVertexBuffer texCoordBuffer;
            unsafe
            {
                // Each array is pinned only for its buffer creation call; &array[0] needs at least
                // one element, so an empty array throws here.
                fixed (Vector3* positions = &geometryAppender.Positions[0])
                {
                    // Strides are sizeof Vector3 = 12 bytes for positions and normals and sizeof
                    // Vector2 = 8 for texture coordinates; TotalVertexCount, not the array length,
                    // sets how many elements are read.
                    positionBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, new IntPtr(positions));
                }

                fixed (Vector3* normals = &geometryAppender.Normals[0])
                {
                    normalBuffer   = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, new IntPtr(normals));
                }

                fixed (Vector2* texture_coordinates = &geometryAppender.TextureCoordinates[0])
                {
                    texCoordBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(8, geometryAppender.TotalVertexCount, new IntPtr(texture_coordinates));
                }
            }
            
            ImmutableIndexBuffer indexBuffer;
            unsafe
            {
                // Indices are pinned as Int4 values, and TotalIndexCount is passed as their count.
                fixed(Int4* pIndex = &geometryAppender.Indices[0])
                {
                    indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(new IntPtr(pIndex), geometryAppender.TotalIndexCount, true);
                }
            }

            resourceDisposer = new DelegateDisposable(() =>
            {
                positionBuffer.Dispose();
                normalBuffer.Dispose();
                texCoordBuffer.Dispose();
                indexBuffer.Dispose();
            });

            BoundingBox aabb;
            // Bounds cover only the first TotalVertexCount positions, the same range that was
            // uploaded.
            BoundsBuilders.BoundingBoxFromPoints(geometryAppender.Positions, 0, geometryAppender.TotalVertexCount, out aabb);

            // The buffer order position, normal, texture coordinates is what QuadGeometry expects
            // for this preset: buffers 0, 1 and 2.
            return new QuadGeometry(GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Array),
                                         indexBuffer, aabb,
                                         positionBuffer, normalBuffer, texCoordBuffer);
        }

        public QuadGeometry CreateQuad(Quad descriptor, out IDisposable resourceDisposer)
        {
            // FromAppender finishes reading the appender before it is recycled; CreateGrid,
            // CreateSphere and CreateBox repeat this sequence with their own builder.
            var appender = appenderPool.Acquire();
            var builder = new RectangleQuadBuilder();
            builder.Construct(descriptor,
                (v, n, t) => appender.AppendVertex(v, n, t),
                (ind) => appender.AppendFace(ind));
            var mesh = this.FromAppender(appender, out resourceDisposer);
            appenderPool.Recycle(appender);
            return mesh;
        }

        public QuadGeometry CreateGrid(Grid descriptor, out IDisposable resourceDisposer)
        {
            var appender = appenderPool.Acquire();
            var builder = new RectangleGridBuilder();
            builder.Construct(descriptor,
                (v, n, t) => appender.AppendVertex(v, n, t),
                (ind) => appender.AppendFace(ind));
            var mesh = this.FromAppender(appender, out resourceDisposer);
            appenderPool.Recycle(appender);
            return mesh;
        }

        public QuadGeometry CreateSphere(Sphere descriptor, out IDisposable resourceDisposer)
        {
            var appender = appenderPool.Acquire();
            var builder = new SphereQuadBuilder();
            builder.Construct(descriptor,
                (v, n, t) => appender.AppendVertex(v, n, t),
                (ind) => appender.AppendFace(ind));
            var mesh = this.FromAppender(appender, out resourceDisposer);
            appenderPool.Recycle(appender);
            return mesh;
        }

        public QuadGeometry CreateBox(Box descriptor, out IDisposable resourceDisposer)
        {
            var appender = appenderPool.Acquire();
            var builder = new BoxQuadBuilder();
            builder.Construct(descriptor,
                (v, n, t) => appender.AppendVertex(v, n, t),
                (ind) => appender.AppendFace(ind));
            var mesh = this.FromAppender(appender, out resourceDisposer);
            appenderPool.Recycle(appender);
            return mesh;
        }
    }
}
