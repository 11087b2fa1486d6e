/*
 * Holds the settings of a rounded rectangle as a descriptor that reports its changes and compares
 * by value. Each setter raises a property change only when the new value differs, so assigning the
 * same value again is silent.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A flat rounded rectangle in PlaneAxis: the corner arcs of OuterRadius are centred on
/// (±InnerRadius.X, ±InnerRadius.Y). With EnableCenter it is filled; otherwise only the border
/// between the inner rectangle and the outline is built.
/// </summary>
public class RoundRectangle : PrimitiveDescriptorBase, IEquatable<RoundRectangle>
{
    Vector2 innerRadius;
    float outerRadius;
    int cornerResolution;
    bool enableCenter;
    PlaneAxis planeAxis;

    [Name("Inner Radius")]
    public Vector2 InnerRadius { get => innerRadius; set { if (innerRadius != value) { innerRadius = value; RaisePropertyChanged(); } } }

    [Name("Outer Radius")]
    public float OuterRadius { get => outerRadius; set { if (outerRadius != value) { outerRadius = value; RaisePropertyChanged(); } } }

    [Name("Corner Resolution")]
    public int CornerResolution { get => cornerResolution; set { if (cornerResolution != value) { cornerResolution = value; RaisePropertyChanged(); } } }

    [Name("Enable Center")]
    public bool EnableCenter { get => enableCenter; set { if (enableCenter != value) { enableCenter = value; RaisePropertyChanged(); } } }

    [Name("Plane Axis")]
    public PlaneAxis PlaneAxis { get => planeAxis; set { if (planeAxis != value) { planeAxis = value; RaisePropertyChanged(); } } }

    public RoundRectangle()
    {
        // With these defaults the arcs are centred at ±0.35 and reach 0.15 beyond that, so the
        // outline spans ±0.5 on each axis: a unit square with rounded corners.
        innerRadius = new Vector2(0.35f, 0.35f);
        outerRadius = 0.15f;
        enableCenter = true;
        cornerResolution = 20;
        planeAxis = PlaneAxis.XY;
    }

    [Ignore]
    public override string PrimitiveType => "RoundRect";

    /// <summary>
    /// All five fields must match; a null argument gives false rather than an error.
    /// </summary>
    public bool Equals(RoundRectangle o)
    {
        if (o == null)
            return false;

        return cornerResolution == o.cornerResolution && enableCenter == o.enableCenter && innerRadius == o.innerRadius
            && outerRadius == o.outerRadius && planeAxis == o.planeAxis;
    }
}
