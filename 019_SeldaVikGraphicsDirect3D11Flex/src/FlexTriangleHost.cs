/*
 * Stages triangles for the solver: Append adds three particle indices and one normal, keeping the
 * lists at three to one. Update passes both arrays and the triangle count to the solver, but only
 * when at least one triangle is staged; Reset empties both lists.
 */
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Host-side triangle staging: three particle indices and one normal per triangle, sent to the
    /// solver as its dynamic triangles.
    /// </summary>
    public class FlexTriangleHost
    {
        public StructList<int> indices;
        StructList<Vector3> normals;

        /// <summary>
        /// The count comes from normals, so adding to the public indices list alone does not change
        /// it.
        /// </summary>
        public int TriangleCount => normals.Count;

        public FlexTriangleHost(int capacity)
        {
            indices = new StructList<int>(capacity * 3);
            normals = new StructList<Vector3>(capacity);
        }

        public void Append(int i0, int i1, int i2, Vector3 normal)
        {
            indices.Add(i0);
            indices.Add(i1);
            indices.Add(i2);
            normals.Add(normal);
        }

        public void Update(Solver solver)
        {
            if (TriangleCount > 0)
            {
                solver.SetDynamicTriangles(indices.InternalArray, normals.InternalArray, TriangleCount);
            }
        }

        public void Reset()
        {
            indices.Clear();
            normals.Clear();
        }
    }
}
