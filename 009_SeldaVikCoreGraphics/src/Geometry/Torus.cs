using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A ring-shaped tube around Y: Radius from the centre to the middle of the tube, Thickness the
/// radius of the tube, ResolutionX steps around the ring and ResolutionY around the tube.
/// </summary>
public class Torus : PrimitiveDescriptorBase, IEquatable<Torus>
{
    float radius;
    float thickness;
    int resolutionX;
    int resolutionY;

    public float Radius { get => radius; set { if (radius != value) { radius = value; RaisePropertyChanged(); } } }

    public float Thickness { get => thickness; set { if (thickness != value) { thickness = value; RaisePropertyChanged(); } } }

    [Name("Resolution X")]
    public int ResolutionX { get => resolutionX; set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } } }

    [Name("Resolution Y")]
    public int ResolutionY { get => resolutionY; set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } } }

    public Torus()
    {
        radius = 0.5f;
        thickness = 0.1f;
        resolutionX = 16;
        resolutionY = 16;
    }

    [Ignore]
    public override string PrimitiveType => "Torus";

    public bool Equals(Torus o)
    {
        if (o == null)
            return false;

        return radius == o.radius && thickness == o.thickness && resolutionX == o.resolutionX && resolutionY == o.resolutionY;
    }
}
