/*
 * Names the spline data channels: position, color, radius, and clip start and end.
 */
namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public enum SplineAttribute
    {
        Position,
        Color,
        Radius,
        ClipFrom,
        ClipTo
    }
}
