/*
 * Rejects any vertex attribute in either the read or write set whose feature is off in the
 * description. For example, reading Color with EnableColor false returns false. Attributes that
 * have no flag check here are always accepted.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry;

public static class GpuGeometryDescriptionExtensions
{
    public static bool IsValid(this GpuGeometryDescription description,
        GeometryVertexAttributes readAttributes, GeometryVertexAttributes writeAttributes)
    {
        var attr = readAttributes | writeAttributes;
        if (!description.EnableTexCoord && attr.HasFlag(GeometryVertexAttributes.Texcoord))
            return false;

        if (!description.EnableColor && attr.HasFlag(GeometryVertexAttributes.Color))
            return false;

        if (!description.EnableObjectId && attr.HasFlag(GeometryVertexAttributes.ObjectID))
            return false;

        if (!description.EnableTangentFrame && attr.HasFlag(GeometryVertexAttributes.Tangent))
            return false;

        return true;
    }
}
