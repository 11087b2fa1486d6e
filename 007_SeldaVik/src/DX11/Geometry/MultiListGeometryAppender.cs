using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.DX11.Geometry
{
    /// <summary>
    /// Collects what a geometry generator hands out into separate lists: one position and one
    /// normal per vertex, and three indices per triangle.
    /// </summary>
    public class MultiListGeometryAppender
    {
        private readonly List<Vector3> positions = new List<Vector3>();
        private readonly List<Vector3> normals = new List<Vector3>();
        private readonly List<int> indices = new List<int>();

        public List<Vector3> Positions { get { return this.positions; } }

        public List<Vector3> Normals { get { return this.normals; } }

        public List<int> Indices { get { return this.indices; } }

        /// <summary>
        /// The texture coordinate is not kept.
        /// </summary>
        public void AppendVertex(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            this.positions.Add(position);
            this.normals.Add(normal);
        }

        public void AppendIndex(Int3 triangle)
        {
            this.indices.Add(triangle.X);
            this.indices.Add(triangle.Y);
            this.indices.Add(triangle.Z);
        }
    }
}
