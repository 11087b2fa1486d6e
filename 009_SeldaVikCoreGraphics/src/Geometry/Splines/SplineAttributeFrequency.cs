/*
 * Says whether an attribute value is stored per point or per spline.
 */
namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public enum SplineAttributeFrequency
    {
        PerPoint,
        PerSpline,
    }
}
