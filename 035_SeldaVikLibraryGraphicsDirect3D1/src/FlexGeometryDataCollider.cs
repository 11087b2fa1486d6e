/*
 * Builds a triangle-mesh collider from CPU-side GeometryData and returns it as a reused
 * CollisionObject. On an update, positions are copied into a reusable Vector4 list. Indices are
 * copied triangle by triangle, optionally with the winding flipped. The bounding box is computed
 * from the copied positions, and the mesh is refilled from the lists' backing arrays. Size and
 * pose are applied on every call.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using SharpDX.Mathematics;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Attributes;
using static SeldaVik.Core.Maths.BoundsBuilders;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class FlexGeometryDataCollider
    {
        private TriangleMesh triMesh;

        private TriangleMeshShape triMeshShape;

        private CollisionObject co;

        [Metadata("flt.library.graphics.direct3d11.flex.geometrydatacollider", "GeometryDataCollider", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help="")]
        [Operator(false)]
        public CollisionObject ObjExporter(FlexLibrary flexLibrary, GeometryData geometryData, Vector3 position, [Default(1.0f)]Vector3 size, Quaternion orientation, bool updateGeometry = true, bool reverseWinding = true)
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

            // As in the geometry node, a first pass always runs; first is cleared once the
            // geometry has been built.
            if (updateGeometry || first)
            {
                if (geometryData != null)
                {
                    // Only whole triangles are copied into the index list: with 8 indices, faces
                    // is 2, so the copy covers 6 of them.
                    int vertexCount  = geometryData.VertexCount;
                    int indicesCount = geometryData.IndicesCount;
                    int faces = indicesCount / 3;

                    // The two lists are kept across calls. Their capacity is set and they are
                    // emptied, so each update refills them from the start.
                    positions.SetCapacity(vertexCount);
                    indices.SetCapacity(indicesCount);

                    positions.Clear();
                    indices.Clear();

                    unsafe
                    {
                        // The raw pointers are read as tightly packed Vector3 positions and 32-bit
                        // int indices, so the data must be laid out that way.
                        Vector3* _positions = (Vector3*)geometryData.GetBufferData(VertexAttributeKind.Position);
                        int* _indices       = (int*)geometryData.GetIndexData();
                        for (int i = 0; i < vertexCount; i++)
                        {
                            // Each position is widened to a Vector4 with w set to 1.
                            positions.Add(new Vector4(_positions[i], 1.0f));
                        }

                        // Swaps the second and third index of each triangle, so a triangle (0,1,2)
                        // is stored as (0,2,1) and its facing is reversed.
                        if (reverseWinding)
                        {
                            for (int i = 0; i < faces; i++)
                            {
                                indices[i * 3 + 0] = _indices[i * 3 + 0];
                                indices[i * 3 + 2] = _indices[i * 3 + 1];
                                indices[i * 3 + 1] = _indices[i * 3 + 2];
                            }
                        }
                        else
                        {
                            for (int i = 0; i < faces; i++)
                            {
                                indices[i * 3 + 0] = _indices[i * 3 + 0];
                                indices[i * 3 + 1] = _indices[i * 3 + 1];
                                indices[i * 3 + 2] = _indices[i * 3 + 2];
                            }
                        }

                        // Casts the Vector4 positions back to Vector3 to compute the box. The cast
                        // covers the whole backing array, but only the first vertexCount points
                        // are used.
                        BoundingBoxFromPoints(System.Array.ConvertAll(positions.InternalArray, p => (Vector3)p), 0, vertexCount, out BoundingBox bounds);

                        // Uses the backing arrays directly, with the counts limiting how much is
                        // read.
                        triMesh.Update(positions.InternalArray, indices.InternalArray, vertexCount, indicesCount, bounds.Minimum, bounds.Maximum);
                        first = false;
                    }
                }
            }

            triMeshShape.Size = size;
            co.UpdatePose(position, orientation);

            return co;
        }

        /// <summary>
        /// Kept true until the first update with non-null data has finished, as described at the
        /// update branch.
        /// </summary>
        private bool first = true;

        /// <summary>
        /// Reused position storage that is refilled on each update.
        /// </summary>
        private StructList<Vector4> positions = new StructList<Vector4>();

        /// <summary>
        /// Reused index storage that is refilled on each update.
        /// </summary>
        private StructList<int> indices = new StructList<int>();
    }
}
