/*
 * Selects whether control points are joined linearly or by Bezier curves.
 */
namespace SeldaVik.Core.Maths.Surfaces
{
    public enum ControlPointInterpolationMode
    {
        Linear,
        Bezier
    }
}
