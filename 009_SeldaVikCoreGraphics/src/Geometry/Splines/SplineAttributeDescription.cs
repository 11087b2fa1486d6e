/*
 * Pairs a spline attribute with whether it is stored per point or per spline.
 */
namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public struct SplineAttributeDescription
    {
        public SplineAttribute Attribute;
        public SplineAttributeFrequency Frequency;
    }
}
