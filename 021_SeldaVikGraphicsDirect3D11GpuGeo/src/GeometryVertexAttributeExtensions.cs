/*
 * Gives the byte size of one element of each vertex attribute, with 4 for Weight and for any
 * unlisted value. GeometryVertexData multiplies it by MaxVertexCount to size each buffer and uses
 * it as the vertex size in its views.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public static class GeometryVertexAttributeExtensions
    {
        /// <summary>
        /// Gets the size of a vertex element represented by a flag attribute
        /// </summary>
        public static int GetVertexSize(this GeometryVertexAttribute attribute) => (attribute) switch
        {
            GeometryVertexAttribute.Position => 12,
            GeometryVertexAttribute.Normal => 12,
            GeometryVertexAttribute.Texcoord => 8,
            GeometryVertexAttribute.Color => 16,
            GeometryVertexAttribute.ObjectID => 4,
            GeometryVertexAttribute.Center => 12,
            GeometryVertexAttribute.Tangent => 12,
            GeometryVertexAttribute.Binormal => 12,

            GeometryVertexAttribute.Weight => 4,
            _ => 4
        };
    }
}
