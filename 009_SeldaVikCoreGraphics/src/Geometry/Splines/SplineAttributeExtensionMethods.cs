/*
 * Computes buffer layouts for spline attributes: a byte size per element for each attribute, an
 * element count from its frequency, and their product as the buffer size. Per-spline attributes
 * have one element per spline, and per-point attributes have one per control point of every
 * spline. Any other value throws InvalidOperationException.
 */
using System;

namespace SeldaVik.Core.Graphics.Geometry.Splines;

public static class SplineAttributeExtensionMethods
{
    public static int GetElementSize(this SplineAttribute attribute)
    {
        switch (attribute)
        {
            case SplineAttribute.Radius:
            case SplineAttribute.ClipFrom:
            case SplineAttribute.ClipTo:
                return sizeof(float);
            case SplineAttribute.Color:
                return 16;
            case SplineAttribute.Position:
                return 12;
            default:
                throw new InvalidOperationException("invalid spline attribute");
        }
    }

    /// <summary>
    /// Gives the same count that GetBufferSize multiplies by the element size, so the two switches
    /// must stay in step.
    /// </summary>
    public static int GetElementCount(this SplineGeometryDescription description, SplineAttributeDescription attribute)
    {        
        switch (attribute.Frequency)
        {
            case SplineAttributeFrequency.PerSpline:
                return description.SplineCount;
            case SplineAttributeFrequency.PerPoint:
                return description.SplineCount * description.ControlPointPerSpline;
            default:
                throw new InvalidOperationException("invalid spline attribute");
        }
    }

    /// <summary>
    /// Per point, a radius over 10 splines of 8 points takes 4 * 10 * 8 = 320 bytes; per spline, a
    /// color over 10 splines takes 16 * 10 = 160.
    /// </summary>
    public static int GetBufferSize(this SplineGeometryDescription description, SplineAttributeDescription attribute)
    {
        int sizeof_elem = attribute.Attribute.GetElementSize();
        switch (attribute.Frequency)
        {
            case SplineAttributeFrequency.PerSpline:
                return sizeof_elem * description.SplineCount;
            case SplineAttributeFrequency.PerPoint:
                return sizeof_elem * description.SplineCount * description.ControlPointPerSpline;
            default:
                throw new InvalidOperationException("invalid spline attribute");
        }
    }
}
