/*
 * Records counts, optional-attribute flags and bounds for one triangle mesh, and computes the
 * mesh's data size in bytes.
 */
using SeldaVik.Core.Graphics.Geometry.Builders.Splines;

namespace SeldaVik.Core.Graphics.Geometry.Meshes
{
    public struct TriangleMeshAssetDescription
    {
        public int VertexCount;
        public int IndexCount;
        public int HasNormals;
        public int HasTexCoord;
        public int HasTangent;
        public int HasObjectID;

        public SharpDX.BoundingBox BoundingBox;

        /// <summary>
        /// Counts 4 bytes per index, 12 per vertex as a base, then per vertex 12 for normals, 8 for
        /// texture coordinates, 24 for tangents and 4 for object IDs, where any nonzero flag counts
        /// as set; e.g. 100 indices and 50 vertices with normals only give 400 + 600 + 600 = 1600.
        /// </summary>
        public int CalculateMeshSize()
        {
            var meshSize = 0;
            meshSize += this.IndexCount * 4;

            meshSize += this.VertexCount * 12;
            if (this.HasNormals != 0)
                meshSize += this.VertexCount * 12;
            if (this.HasTexCoord != 0)
                meshSize += this.VertexCount * 8;

            if (this.HasTangent != 0)
            {
                meshSize += this.VertexCount * 12;
                meshSize += this.VertexCount * 12;
            }

            if (this.HasObjectID != 0)
                meshSize += this.VertexCount * 4;

            return meshSize;
        }
    }
}
