/*
 * Turns CPU-side vertex and index arrays into Direct3D 11 immutable buffers and wraps them in
 * Geometry objects, each with a vertex layout, a binding id from the cache and a bounding box.
 * Primitive builders fill a pooled TriangleGeometryAppender through its AppendVertex and
 * AppendTriangle callbacks. FromTriangleAppender then pins the appender's arrays, uploads each
 * vertex stream and the index buffer, and optionally derives tangents and binormals, after which
 * the appender goes back to the pool. Each conversion returns an IDisposable that disposes the
 * buffers it created, so the caller owns those resources while the Geometry holds only read views
 * of them.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Keeps no geometry of its own: every method creates a fresh set of buffers, so calling a
    /// Create method twice with the same descriptor gives two independent geometries, each with its
    /// own disposer.
    /// </summary>
    public class GeometryFactory
    {
        /// <summary>
        /// Supplies the ResourceFactory that every vertex and index buffer in this class is created
        /// through.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Asked for a binding id for the layout preset of each geometry built here.
        /// </summary>
        private GeometryBindingCache geometryBindingCache;

        /// <summary>
        /// Shared by all Create methods and by callers of AcquireAppender, so appenders are reused
        /// rather than allocated per primitive.
        /// </summary>
        private ManagedObjectPool<TriangleGeometryAppender> appenderPool;

        public GeometryFactory(Direct3D11GraphicsDevice graphicsDevice, GeometryBindingCache geometryBindingCache)
        {
            // Both dependencies are checked up front because every later method uses them without
            // further checks.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            if (geometryBindingCache == null)
                throw new ArgumentNullException("geometryBindingCache");
            this.graphicsDevice = graphicsDevice;
            this.geometryBindingCache = geometryBindingCache;
            // The lambda given to the pool calls Reset on an appender, which is how a reused
            // appender is cleared of vertices and indices from an earlier build.
            appenderPool = ManagedObjectPool<TriangleGeometryAppender>.CreateNew<TriangleGeometryAppender>(
                geometryAppender => geometryAppender.Reset(), 4);
        }
        /// <summary>
        /// Lets callers fill an appender by hand and pass it to IndexedPositionBuffer,
        /// FromTriangleAppender or PositionObjectIdAppender. Pair each call with ReleaseAppender
        /// once the conversion has returned.
        /// </summary>
        public TriangleGeometryAppender AcquireAppender()
        {
            return appenderPool.Acquire();
        }
        /// <summary>
        /// Returns the appender to the pool. Do not use it afterwards, because a later Acquire can
        /// hand the same instance out again.
        /// </summary>
        public void ReleaseAppender(TriangleGeometryAppender appender)
        {
            appenderPool.Recycle(appender);
        }


        /// <summary>
        /// Builds an indexed triangle-list geometry that has only a position stream; the appender's
        /// normals and texture coordinates are ignored. Positions and Indices must each hold at
        /// least one element, because taking &amp;array[0] of an empty array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Geometry IndexedPositionBuffer(TriangleGeometryAppender geometryAppender, out IDisposable resourceDisposer)
        {
            ImmutableVertexBuffer positionBuffer;
            unsafe
            {
                // The pointer is valid only while the array is pinned, so the buffer has to be
                // created inside the fixed block. The stride of 12 is the size of a Vector3 (three
                // 4-byte floats). Only TotalVertexCount elements are described, so a longer
                // backing array is acceptable.
                fixed (Vector3* positionsPtr = &geometryAppender.Positions[0])
                {
                    positionBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, (IntPtr)positionsPtr);
                }
            }
            ImmutableIndexBuffer indexBuffer;
            unsafe
            {
                // Indices are stored as Int3 values of three ints each, and the buffer is sized by
                // the appender's TotalIndexCount.
                fixed (Int3* indicesPtr = &geometryAppender.Indices[0])
                {
                    indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer((IntPtr)indicesPtr, geometryAppender.TotalIndexCount, true);
                }
            }
            // The closure captures both buffers and disposes them together. The returned Geometry
            // refers to them only through read views, so the caller keeps resourceDisposer and
            // disposes it once the geometry is no longer drawn.
            resourceDisposer = new DelegateDisposable(() =>
            {
                positionBuffer.Dispose();
                indexBuffer.Dispose();
            });
            var geometryLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3);
            // The binding id comes from the cache, keyed by the Position3 layout that this
            // geometry declares.
            var bindingId = geometryBindingCache.GetBindingId(geometryLayout);
            BoundingBox bb;
            // The box covers positions 0 through TotalVertexCount-1, and leftover entries past the
            // count are ignored. For example, a count of 3 with points (0,0,0), (2,1,0) and
            // (1,3,-1) gives a minimum of (0,0,-1) and a maximum of (2,3,0).
            BoundsBuilders.BoundingBoxFromPoints(geometryAppender.Positions, 0, geometryAppender.TotalVertexCount, out bb);
            return new Geometry(PrimitiveTopology.TriangleList, GeometryLayout.AsPreset(VertexLayoutPreset.Position3),  bindingId,
                (IndexBufferReadView)indexBuffer, bb, (VertexBufferReadView)positionBuffer);
        }

        /// <summary>
        /// Builds a position-only geometry from a MultiListVertexAppender with a topology chosen by
        /// the caller. Null is passed as the index buffer, so vertices are used in array order. The
        /// internal array must hold at least one element for the fixed statement to succeed.
        /// </summary>
        public Geometry VertexPositionBuffer(MultiListVertexAppender geometryAppender, PrimitiveTopology topology, out IDisposable resourceDisposer)
        {
            ImmutableVertexBuffer positionBuffer;
            unsafe
            {
                // InternalArray is the list's backing storage and can be longer than VertexCount;
                // only VertexCount positions, at 12 bytes each, are uploaded.
                fixed (Vector3* positionsPtr = &geometryAppender.Positions.InternalArray[0])
                {
                    positionBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.VertexCount, (IntPtr)positionsPtr);
                }
            }
            // Only one buffer is created on this path, so only that buffer is disposed.
            resourceDisposer = new DelegateDisposable(() =>
            {
                positionBuffer.Dispose();
            });
            var geometryLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3);
            var bindingId = geometryBindingCache.GetBindingId(geometryLayout);
            BoundingBox bb;
            // The bounds use the same VertexCount as the upload, so spare capacity in
            // InternalArray does not widen the box.
            BoundsBuilders.BoundingBoxFromPoints(geometryAppender.Positions.InternalArray, 0, geometryAppender.VertexCount,  out bb);
            return new Geometry(topology, GeometryLayout.AsPreset(VertexLayoutPreset.Position3), bindingId, null, bb, (VertexBufferReadView)positionBuffer);
        }

        /// <summary>
        /// Main conversion used by every Create method. It uploads positions, normals and texture
        /// coordinates as separate streams plus the index buffer. With buildTangents it also
        /// derives tangent and binormal streams and uploads them. Normals and TextureCoordinates
        /// need at least TotalVertexCount entries each, because every stream is created with that
        /// count, and none of the four arrays may be empty.
        /// </summary>
        public Geometry FromTriangleAppender(TriangleGeometryAppender geometryAppender, bool buildTangents, out IDisposable resourceDisposer)
        {
            ImmutableVertexBuffer positionBuffer, normalBuffer, texCoordBuffer;
            // These start as null so the disposer closure can tell whether the tangent path
            // created them.
            ImmutableVertexBuffer binormBuffer = null;
            ImmutableVertexBuffer tangentBuffer = null;
            unsafe
            {
                fixed (Vector3* positionsPtr = &geometryAppender.Positions[0])
                {
                    positionBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, (IntPtr)positionsPtr);
                }
                fixed (Vector3* normalsPtr = &geometryAppender.Normals[0])
                {
                    normalBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, (IntPtr)normalsPtr);
                }
                fixed (Vector2* uvPtr = &geometryAppender.TextureCoordinates[0])
                {
                    // Texture coordinates are Vector2, so the stride is 8 bytes (two floats)
                    // instead of 12.
                    texCoordBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(8, geometryAppender.TotalVertexCount, (IntPtr)uvPtr);
                }
            }
            ImmutableIndexBuffer indexBuffer;
            unsafe
            {
                fixed (Int3* indicesPtr = &geometryAppender.Indices[0])
                {
                    // Index data is uploaded once and shared by both layout branches below.
                    indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer((IntPtr)indicesPtr, geometryAppender.TotalIndexCount, true);
                }
            }
            // The tangent and binormal arrays are sized by Positions.Length, the full backing
            // array, while only the first TotalVertexCount entries are uploaded further down.
            if (buildTangents)
            {
                var tangents = new Vector3[geometryAppender.Positions.Length];
                var binormals = new Vector3[geometryAppender.Positions.Length];
                unsafe
                {
                    fixed (Int3* indicesPtr = &geometryAppender.Indices[0])
                    {
                        fixed (Vector3* positionsPtr = &geometryAppender.Positions[0])
                        {
                            fixed (Vector3* normalsPtr = &geometryAppender.Normals[0])
                            {
                                fixed (Vector2* textureCoordinatesPtr = &geometryAppender.TextureCoordinates[0])
                                {
                                    fixed (Vector3* tangentsPtr = &tangents[0])
                                    {
                                        fixed (Vector3* binormalsPtr = &binormals[0])
                                        {
                                            // ComputeTangentFrame reads TotalFaceCount triangles
                                            // from the pinned index array, together with
                                            // positions, normals and texture coordinates for
                                            // tangents.Length vertices, and writes into the pinned
                                            // tangent and binormal arrays. For example, a quad
                                            // made of 2 faces over 4 vertices fills 4 tangents and
                                            // 4 binormals.
                                            MeshProcUtils.ComputeTangentFrame(
                                                (IntPtr)indicesPtr, geometryAppender.TotalFaceCount, 
                                                (IntPtr)positionsPtr, (IntPtr)normalsPtr, (IntPtr)textureCoordinatesPtr, tangents.Length, 
                                                (IntPtr)tangentsPtr, (IntPtr)binormalsPtr);
                                            // Both buffers are created in the innermost fixed
                                            // block, where the output pointers are still pinned,
                                            // and both use the Vector3 stride of 12.
                                            binormBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, (IntPtr)binormalsPtr);
                                            tangentBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, (IntPtr)tangentsPtr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Null-conditional calls cover the path without tangents, where binormBuffer and
            // tangentBuffer stay null.
            resourceDisposer = new DelegateDisposable(() =>
            {
                positionBuffer.Dispose();
                normalBuffer.Dispose();
                texCoordBuffer.Dispose();
                indexBuffer.Dispose();
                binormBuffer?.Dispose();
                tangentBuffer?.Dispose();
            });
            // The layout follows buildTangents: five vertex streams under the TBN preset, or three
            // without it. The views are passed as position, normal, texture coordinate, tangent,
            // binormal, which is not the order in which the binormal and tangent buffers were
            // created. Check this argument order against the preset whenever either one changes.
            if (buildTangents)
            {
                var geometryLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array);
                var bindingId = geometryBindingCache.GetBindingId(geometryLayout);
                BoundingBox bb;
                // The bounds depend only on positions, so both branches compute the same box.
                BoundsBuilders.BoundingBoxFromPoints(geometryAppender.Positions, 0, geometryAppender.TotalVertexCount, out bb);
                return new Geometry(PrimitiveTopology.TriangleList, 
                    GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array), bindingId, 
                    (IndexBufferReadView)indexBuffer, 
                    bb, 
                    (VertexBufferReadView)positionBuffer, 
                    (VertexBufferReadView)normalBuffer, 
                    (VertexBufferReadView)texCoordBuffer,
                    (VertexBufferReadView)tangentBuffer,
                    (VertexBufferReadView)binormBuffer
                    );
            }
            else
            {
                // Without tangents the geometry uses the Position3_Normal3_UV2 preset and carries
                // three vertex streams.
                var geometryLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2);
                var bindingId = geometryBindingCache.GetBindingId(geometryLayout);
                BoundingBox bb;
                BoundsBuilders.BoundingBoxFromPoints(geometryAppender.Positions, 0, geometryAppender.TotalVertexCount, out bb);
                return new Geometry(PrimitiveTopology.TriangleList, 
                    GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2), bindingId, 
                    (IndexBufferReadView)indexBuffer, 
                    bb,
                    (VertexBufferReadView)positionBuffer, 
                    (VertexBufferReadView)normalBuffer, 
                    (VertexBufferReadView)texCoordBuffer);
            }
        }

        /// <summary>
        /// Creates a geometry where positions, normals and points have to computed by the vertex shader based on object index 
        /// for generaterting complex mesh out of simple ones.
        /// Position and normal of the primitive is stored at base indice 
        /// </summary>
        /// <param name="geometryAppender"></param>
        /// <param name="objectIds"></param>
        /// <param name="resourceDisposer"></param>
        /// <returns></returns>
        public Geometry PositionObjectIdAppender(TriangleGeometryAppender geometryAppender,
            int[] objectIds, out IDisposable resourceDisposer)
        {
            // objectIds supplies a third vertex stream of one int per vertex, with a stride of
            // sizeof(int), which is 4 bytes. It must be non-empty and hold at least
            // TotalVertexCount entries, since that many are read from it. The appender's texture
            // coordinates are not uploaded on this path.
            ImmutableVertexBuffer positionBuffer, normalBuffer, objectIdsBuffer;
            unsafe
            {
                fixed (Vector3* positionsPtr = &geometryAppender.Positions[0])
                {
                    positionBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, (IntPtr)positionsPtr);
                }
                fixed (Vector3* normalsPtr = &geometryAppender.Normals[0])
                {
                    normalBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(12, geometryAppender.TotalVertexCount, (IntPtr)normalsPtr);
                }
                fixed (int* objectIdsPtr = &objectIds[0])
                {
                    objectIdsBuffer = graphicsDevice.ResourceFactory.CreateImmutableVertexBuffer(sizeof(int), geometryAppender.TotalVertexCount, (IntPtr)objectIdsPtr);
                }
            }
            ImmutableIndexBuffer indexBuffer;
            unsafe
            {
                // The index buffer is built the same way as in FromTriangleAppender, from Int3
                // triangles sized by TotalIndexCount.
                fixed (Int3* indicesPtr = &geometryAppender.Indices[0])
                {
                    indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer((IntPtr)indicesPtr, geometryAppender.TotalIndexCount, true);
                }
            }
            // All four buffers created here belong to the caller through this disposer.
            resourceDisposer = new DelegateDisposable(() =>
            {
                positionBuffer.Dispose();
                normalBuffer.Dispose();
                indexBuffer.Dispose();
                objectIdsBuffer.Dispose();
            });
            // The object id stream is declared by the Position3_Normal3_ObjectId preset, and the
            // views follow in the order position, normal, object id.
            var geometryLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_ObjectId);
            var bindingId = geometryBindingCache.GetBindingId(geometryLayout);
            BoundingBox bb;
            BoundsBuilders.BoundingBoxFromPoints(geometryAppender.Positions, 0, geometryAppender.TotalVertexCount, out bb);
            return new Geometry(PrimitiveTopology.TriangleList, GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_ObjectId),  bindingId,
                (IndexBufferReadView)indexBuffer, bb, (VertexBufferReadView)positionBuffer, (VertexBufferReadView)normalBuffer, 
                (VertexBufferReadView)objectIdsBuffer);
        }

        #region [Primitive Geometry Factory Methods]

        /// <summary>
        /// Every primitive method follows the same path. It takes an appender from the pool, lets a
        /// builder push vertices and triangles into it through the AppendVertex and AppendTriangle
        /// callbacks, converts it with FromTriangleAppender, then recycles it. The descriptor is
        /// handed to the builder unchanged, and buildTangents chooses the vertex layout.
        /// </summary>
        public Geometry CreateBezierPatch(BezierPatch2d descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new BezierPatch2dBuilder();
            // The method groups are bound to this particular appender instance, so the builder
            // writes straight into the pooled appender's arrays.
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            // The appender is recycled only after FromTriangleAppender has finished reading its
            // pinned arrays; the returned geometry holds buffer views, not the appender.
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Same pooled path, with BoxBuilder filling the appender from the Box descriptor.
        /// </summary>
        public Geometry CreateBox(Box descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new BoxBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateParallelogram(Parallelogram descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new ParallelogramBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Same pooled path, with CylinderBuilder producing the triangles.
        /// </summary>
        public Geometry CreateCylinder(Cylinder descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new CylinderBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// CylinderLatticeBuilder fills the appender in the same way, so buildTangents works the
        /// same here as for the single cylinder.
        /// </summary>
        public Geometry CreateCylinderLattice(CylinderLattice descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new CylinderLatticeBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateDisc(Disc descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new DiscBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Same pooled path, with Superformula2dBuilder filling the appender from the descriptor's
        /// parameters.
        /// </summary>
        public Geometry CreateSuperformula2d(Superformula2d descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new Superformula2dBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateDiscZ(DiscZ descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new DiscZBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateDodecahedron(Dodecahedron descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new DodecahedronBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreatePyramid(Pyramid descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new PyramidBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Same pooled path, with GridBuilder producing the triangles from the Grid descriptor.
        /// </summary>
        public Geometry CreateGrid(Grid descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new GridBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateIcoGrid(IcoGrid descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new IcoGridBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateIcosahedron(Icosahedron descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new IcosahedronBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Same pooled path, with IcoSphereBuilder producing the triangles from the IcoSphere
        /// descriptor.
        /// </summary>
        public Geometry CreateIcoSphere(IcoSphere descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new IcoSphereBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateOctahedron(Octahedron descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new OctahedronBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateQuad(Quad descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new QuadBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Differs from CreateQuad only in the builder. QuadArrayBuilder receives instanceCount
        /// through its field initializer, so the value is set before Construct reads the
        /// descriptor.
        /// </summary>
        public Geometry CreateQuadArray(Quad descriptor, int instanceCount, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new QuadArrayBuilder() { instanceCount = instanceCount };
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateRoundedRectangle(RoundRectangle descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new RoundRectangleBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateRoundedRectangleZ(RoundRectangleZ descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new RoundRectangleZBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Same pooled path, with SphereBuilder producing the triangles from the Sphere descriptor.
        /// </summary>
        public Geometry CreateSphere(Sphere descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new SphereBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        public Geometry CreateTetrahedron(Tetrahedron descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new TetrahedronBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Same pooled path, with TorusBuilder producing the triangles.
        /// </summary>
        public Geometry CreateTorus(Torus descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new TorusBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }
        /// <summary>
        /// Same pooled path for a single Triangle descriptor; tangents can be requested for it like
        /// any other primitive.
        /// </summary>
        public Geometry CreateTriangle(Triangle descriptor, bool buildTangents, out IDisposable resourceDisposer)
        {
            var geometryBuilder = appenderPool.Acquire();
            var builder = new TriangleBuilder();
            builder.Construct(descriptor, geometryBuilder.AppendVertex, geometryBuilder.AppendTriangle);
            var geometry = FromTriangleAppender(geometryBuilder, buildTangents, out resourceDisposer);            
            appenderPool.Recycle(geometryBuilder);
            return geometry;
        }

        #endregion
    }    
}
