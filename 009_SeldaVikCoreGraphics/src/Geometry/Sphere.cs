using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A UV sphere described by its radius, the number of columns and rows, and how many times the
/// angles wrap around in each direction.
/// </summary>
public class Sphere : PrimitiveDescriptorBase, IEquatable<Sphere>
{
    float radius;
    int resolutionX;
    int resolutionY;
    float cyclesX;
    float cyclesY;

    public float Radius { get => radius; set { if (radius != value) { radius = value; RaisePropertyChanged(); } } }
    [Name("Resolution X")]
    public int ResolutionX { get => resolutionX; set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } } }
    [Name("Resolution Y")]
    public int ResolutionY { get => resolutionY; set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } } }
    [Name("Cycles X")]
    public float CyclesX { get => cyclesX; set { if (cyclesX != value) { cyclesX = value; RaisePropertyChanged(); } } }
    [Name("Cycles Y")]
    public float CyclesY { get => cyclesY; set { if (cyclesY != value) { cyclesY = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// A full sphere of radius 0.5 with 16 columns and 16 rows.
    /// </summary>
    public Sphere()
    {
        radius = 0.5f;
        resolutionX = 16;
        resolutionY = 16;
        cyclesX = 1;
        cyclesY = 1;
    }

    [Ignore]
    public override string PrimitiveType => "Sphere";

    public bool Equals(Sphere o)
    {
        if (o == null)
            return false;

        return radius == o.radius && resolutionX == o.resolutionX && resolutionY == o.resolutionY && cyclesX == o.cyclesX && cyclesY == o.cyclesY;
    }
}
