using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Collects vertices and quad faces into shared arrays. Each face holds the four vertex
    /// indices of one quad, so four indices are counted per face.
    /// </summary>
    public class QuadGeometryAppender
    {
        /// <summary>
        /// Positions, normals and texture coordinates are added together, one entry each per
        /// vertex, so the three lists always have the same length.
        /// </summary>
        private StructList<Vector3> positions;
        private StructList<Vector3> normals;
        private StructList<Vector2> textureCoordinates;
        private StructList<Int4> indices;

        private int vertexCounter;
        private int indexCounter;

        public QuadGeometryAppender()
        {
            positions = new StructList<Vector3>();
            normals = new StructList<Vector3>();
            textureCoordinates = new StructList<Vector2>();
            indices = new StructList<Int4>();
        }

        /// <summary>
        /// Clears all data but keeps the list storage, so the appender can be refilled without
        /// allocating again.
        /// </summary>
        public void Reset()
        {
            vertexCounter = 0;
            indexCounter = 0;

            this.positions.Clear();
            this.normals.Clear();
            this.textureCoordinates.Clear();
            this.indices.Clear();
        }

        public void AppendVertex(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            positions.Add(position);
            normals.Add(normal);
            textureCoordinates.Add(textureCoordinate);
            vertexCounter++;
        }

        public void AppendFace(Int4 face)
        {
            indices.Add(face);
            indexCounter += 4;
        }

        public int TotalVertexCount
        {
            get { return vertexCounter; }
        }

        public int TotalIndexCount
        {
            get { return indexCounter; }
        }

        public int TotalFaceCount
        {
            get { return indexCounter / 4; }
        }

        /// <summary>
        /// These return the list's backing array as it is, not a copy. It may be longer than
        /// TotalVertexCount or TotalFaceCount, and only that many leading entries are valid.
        /// </summary>
        public Vector3[] Positions { get { return positions.InternalArray; } }

        public Vector3[] Normals { get { return normals.InternalArray; } }

        public Vector2[] TextureCoordinates { get { return textureCoordinates.InternalArray; } }

        public Int4[] Indices { get { return indices.InternalArray; } }
    }
}
