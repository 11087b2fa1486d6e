/*
 * Describes a rounded rectangle by a 2D inner radius, an outer radius, a corner resolution, a
 * center flag, and a depth with an offset. Every property notifies only on change, and Equals
 * compares all six values by exact equality.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public class RoundRectangleZ : PrimitiveDescriptorBase, IEquatable<RoundRectangleZ>
{
    Vector2 innerRadius;
    float outerRadius;
    int cornerResolution;
    bool enableCenter;
    float depth;
    float depthOffset;

    [Name("Inner Radius")]
    public Vector2 InnerRadius { get => innerRadius; set { if (innerRadius != value) { innerRadius = value; RaisePropertyChanged(); } } }

    [Name("Outer Radius")]
    public float OuterRadius { get => outerRadius; set { if (outerRadius != value) { outerRadius = value; RaisePropertyChanged(); } } }
    [Name("Corner Resolution")]
    public int CornerResolution { get => cornerResolution; set { if (cornerResolution != value) { cornerResolution = value; RaisePropertyChanged(); } } }
    [Name("Enable Center")]
    public bool EnableCenter { get => enableCenter; set { if (enableCenter != value) { enableCenter = value; RaisePropertyChanged(); } } }
    [Name("Depth")]
    public float Depth { get => depth; set { if (depth != value) { depth = value; RaisePropertyChanged(); } } }
    [Name("Depth Offset")]
    public float DepthOffset { get => depthOffset; set { if (depthOffset != value) { depthOffset = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// Sets defaults through the property setters, but no handler can be attached yet, so no
    /// PropertyChanged reaches anyone. DepthOffset 0 matches the field's initial value, so its
    /// setter does nothing.
    /// </summary>
    public RoundRectangleZ()
    {
        this.InnerRadius = new Vector2(0.35f, 0.35f);
        this.OuterRadius = 0.15f;
        this.EnableCenter = true;
        this.CornerResolution = 20;
        this.Depth = 1;
        this.DepthOffset = 0;
    }

    [Ignore]
    public override string PrimitiveType => "RoundRectZ";

    /// <summary>
    /// Reads fields on one side and properties on the other (depth against Depth), but both read
    /// the same stored values.
    /// </summary>
    public bool Equals(RoundRectangleZ o)
    {
        return (this.CornerResolution == o.CornerResolution &&
                this.EnableCenter == o.EnableCenter &&
                this.InnerRadius == o.InnerRadius &&
                this.OuterRadius == o.OuterRadius &&
                this.depth == o.Depth &&
                this.depthOffset == o.depthOffset);
    }
}
