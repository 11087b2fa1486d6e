/*
 * Builds a triangle-mesh collider from a GPU Geometry and returns it as a CollisionObject that is
 * reused across calls. On an update, the position and index buffers are read back from the device.
 * Bounds are computed over the positions, and the mesh is refilled from that data. Size and pose
 * are applied on every call.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using SharpDX.Mathematics;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Maths.BoundsBuilders;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class FlexGeometryCollider
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private TriangleMesh triMesh;

        private TriangleMeshShape triMeshShape;

        private CollisionObject co;

        /// <summary>
        /// Forces one geometry read even when updateGeometry is false. It is cleared only after a
        /// POSITION view has been found.
        /// </summary>
        private bool first = true;

        public FlexGeometryCollider(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.flex.geometrycollider", "GeometryCollider", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help="")]
        [Operator(false)]
        public CollisionObject ObjExporter(FlexLibrary flexLibrary, Geometry geometry, Vector3 position, Vector3 size, Quaternion orientation, bool updateGeometry = true)
        {
            if (flexLibrary == null)
            {
                return null;
            }

            if (triMesh == null)
            {
                triMesh = new TriangleMesh(flexLibrary);
                triMeshShape = new TriangleMeshShape(triMesh, size);

                co = new CollisionObject(triMeshShape, position, orientation);
            }

            // If the geometry is null or has no POSITION view, first stays true, so the read is
            // tried again on the next call whatever updateGeometry says.
            if (updateGeometry || first)
            {
                if (geometry != null && geometry.TryGetReadView("POSITION", out RawBufferReadView readview))
                {
                    first = false;

                    // The counts come from the graphics context rather than from the buffer sizes,
                    // so they limit how much of the read-back arrays is used.
                    int vertexCount = geometry.ReadVertexCountDebug(graphicsDevice.GraphicsContext);
                    int indicesCount = geometry.ReadIndexCountDebug(graphicsDevice.GraphicsContext);

                    // Reads the whole parent buffer of the POSITION view back to the CPU as
                    // Vector3s. Only the first vertexCount entries go into the bounds.
                    var positions = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(readview.ParentBuffer);
                    BoundingBoxFromPoints(positions, 0, vertexCount, out BoundingBox bounds);

                    // Index data is read back as 32-bit ints from the geometry's index buffer.
                    var indices = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<int>(geometry.IndexBufferView.Value.Buffer);

                    // Bounds passed to the mesh are the computed bounding box.
                    triMesh.Update(positions, indices, vertexCount, indicesCount, bounds.Minimum, bounds.Maximum);

                    var _bounds = triMesh.Bounds;
                }
            }

            // Runs even when the geometry was not re-read, so size and pose stay current.
            triMeshShape.Size = size;
            co.UpdatePose(position, orientation);

            return co;
        }
    }
}
