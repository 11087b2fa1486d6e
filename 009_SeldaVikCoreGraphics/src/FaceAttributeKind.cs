/*
 * Enumerates the per-face attribute kinds: color, weight and polygon center.
 */
namespace SeldaVik.Core.Graphics
{
    public enum FaceAttributeKind
    {
        Color,
        Weight,
        PolygonCenter
    }
}
