/*
 * Collects triangle meshes from several builders into shared position, normal, UV and index lists
 * and cuts them into subsets. Callers append a shape's vertices and triangles with indices local
 * to that shape, then call EndSubset; AppendTriangle shifts each index by the vertex total at the
 * last EndSubset, and EndSubset records the vertex and index ranges added since then. Reset
 * empties everything for reuse.
 */
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class TriangleGeometryAppender
    {
        private StructList<Vector3> positions;
        private StructList<Vector3> normals;
        private StructList<Vector2> textureCoordinates;
        private StructList<Int3> indices;

        private List<GeometrySubsetInformation> subsetsInformation;

        /// <summary>
        /// Running totals; indexCounter counts single indices, three per triangle.
        /// </summary>
        private int vertexCounter;
        private int indexCounter;

        /// <summary>
        /// Totals at the last EndSubset, marking where the open subset begins.
        /// </summary>
        private int lastVertexOffset;
        private int lastIndexOffset;

        public TriangleGeometryAppender(int vertexCapacity, int indexCapacity)
        {
            // Both capacities must be positive or construction throws.
            if (vertexCapacity <= 0) { throw new ArgumentOutOfRangeException("vertexCapacity", "Must be greater than 0"); }
            if (indexCapacity <= 0) { throw new ArgumentOutOfRangeException("indexCapacity", "Must be greater than 0"); }

            positions = new StructList<Vector3>(vertexCapacity);
            normals = new StructList<Vector3>(vertexCapacity);
            textureCoordinates = new StructList<Vector2>(vertexCapacity);
            indices = new StructList<Int3>(indexCapacity);

            subsetsInformation = new List<GeometrySubsetInformation>();
        }

        public TriangleGeometryAppender()
        {
            positions = new StructList<Vector3>();
            normals = new StructList<Vector3>();
            textureCoordinates = new StructList<Vector2>();
            indices = new StructList<Int3>();

            subsetsInformation = new List<GeometrySubsetInformation>();
        }

        /// <summary>
        /// Clears data and counters together, so the next subset starts again at vertex 0 and index
        /// 0.
        /// </summary>
        public void Reset()
        {
            vertexCounter = 0;
            indexCounter = 0;
            lastVertexOffset = 0;
            lastIndexOffset = 0;

            this.subsetsInformation.Clear();
            this.positions.Clear();
            this.normals.Clear();
            this.textureCoordinates.Clear();
            this.indices.Clear();
        }

        /// <summary>
        /// Example: 24 vertices and 12 triangles followed by EndSubset record start vertex 0, 24
        /// vertices, start index 0 and 36 indices; the next subset then begins at vertex 24 and
        /// index 36. With nothing appended it records an empty subset.
        /// </summary>
        public void EndSubset()
        {
            GeometrySubsetInformation subset = new GeometrySubsetInformation()
            {
                VertexCount = vertexCounter - lastVertexOffset,
                StartVertexLocation = lastVertexOffset,

                StartIndexLocation = lastIndexOffset,
                IndexCount = indexCounter - lastIndexOffset
            };

            subsetsInformation.Add(subset);

            lastVertexOffset = vertexCounter;
            lastIndexOffset = indexCounter;
        }

        /// <summary>
        /// The three lists grow in step, so entry n of each belongs to vertex n.
        /// </summary>
        public void AppendVertex(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            this.positions.Add(position);
            this.normals.Add(normal);
            this.textureCoordinates.Add(textureCoordinate);
            vertexCounter++;
        }

        /// <summary>
        /// Flat vertex at z = 0 with normal +Z.
        /// </summary>
        public void AppendVertex2d(Vector2 position, Vector2 textureCoordinate)
        {
            this.positions.Add(new Vector3(position.X, position.Y, 0));
            this.normals.Add(Vector3.UnitZ);
            this.textureCoordinates.Add(textureCoordinate);
            vertexCounter++;
        }

        public void AppendTriangle(Int3 index)
        {
            // Indices count from the first vertex of the open subset; after one 24-vertex subset,
            // a local (0,1,2) is stored as (24,25,26).
            indices.Add(index + new Int3(lastVertexOffset, lastVertexOffset, lastVertexOffset));
            indexCounter += 3;
        }

        public int SubsetCount
        {
            get { return subsetsInformation.Count; }
        }

        public int TotalVertexCount
        {
            get { return vertexCounter; }
        }

        public int TotalIndexCount
        {
            get { return indexCounter; }
        }

        /// <summary>
        /// Every AppendTriangle adds exactly three indices, so this counts whole triangles.
        /// </summary>
        public int TotalFaceCount
        {
            get { return indexCounter / 3; }
        }

        /// <summary>
        /// Valid entries are counted by TotalVertexCount and TotalFaceCount, not by the array
        /// lengths.
        /// </summary>
        public Vector3[] Positions { get { return positions.InternalArray; } }

        public Vector3[] Normals { get { return normals.InternalArray; } }

        public Vector2[] TextureCoordinates { get { return textureCoordinates.InternalArray; } }

        public Int3[] Indices { get { return indices.InternalArray; } }

        /// <summary>
        /// Holds only subsets closed by EndSubset.
        /// </summary>
        public IReadOnlyList<GeometrySubsetInformation> SubsetInformation => subsetsInformation;
    }
}
