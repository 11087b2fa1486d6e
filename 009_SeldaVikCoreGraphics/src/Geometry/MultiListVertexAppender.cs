using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Collects bare vertex positions with no indices, for geometry whose topology is given by
    /// the vertex order alone.
    /// </summary>
    public class MultiListVertexAppender
    {
        private StructList<Vector3> positions = new StructList<Vector3>();

        public void AppendVertex(Vector3 position)
        {
            positions.Add(position);
        }

        /// <summary>
        /// The list's backing array may be longer than VertexCount.
        /// </summary>
        public StructList<Vector3> Positions => positions;

        public int VertexCount => positions.Count;
    }
}
