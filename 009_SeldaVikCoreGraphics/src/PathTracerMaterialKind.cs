/*
 * Selects diffuse, metallic or dielectric path tracer materials.
 */
namespace SeldaVik.Core.Graphics
{
    public enum PathTracerMaterialKind
    {
        Diffuse,
        Metallic,
        Dielectric
    }
}
