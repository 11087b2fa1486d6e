using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A tube whose radius goes from Radius1 at the start to Radius2 at the end, with optional caps,
/// laid along Axis; Center puts its middle at the origin before Offset is added.
/// </summary>
public class Cylinder : PrimitiveDescriptorBase, IEquatable<Cylinder>
{
    float radius1;
    float radius2;
    float length;
    float cycles;
    bool caps;
    int resolutionX;
    int resolutionY;
    bool center;
    float offset;
    Axis axis;

    [Name("Radius 1")]
    public float Radius1 { get => radius1; set { if (radius1 != value) { radius1 = value; RaisePropertyChanged(); } } }
    [Name("Radius 2")]
    public float Radius2 { get => radius2; set { if (radius2 != value) { radius2 = value; RaisePropertyChanged(); } } }
    public float Length { get => length; set { if (length != value) { length = value; RaisePropertyChanged(); } } }
    public float Cycles { get => cycles; set { if (cycles != value) { cycles = value; RaisePropertyChanged(); } } }
    public bool Caps { get => caps; set { if (caps != value) { caps = value; RaisePropertyChanged(); } } }
    [Name("Resolution X")]
    public int ResolutionX { get => resolutionX; set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } } }
    [Name("Resolution Y")]
    public int ResolutionY { get => resolutionY; set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } } }
    public bool Center { get => center; set { if (center != value) { center = value; RaisePropertyChanged(); } } }
    public float Offset { get => offset; set { if (offset != value) { offset = value; RaisePropertyChanged(); } } }
    public Axis Axis { get => axis; set { if (axis != value) { axis = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// The defaults match the library operator: radius 0.5 at both ends, length 1, capped,
    /// 16 by 2 vertices, centred, along Y.
    /// </summary>
    public Cylinder()
    {
        radius1 = 0.5f;
        radius2 = 0.5f;
        length = 1;
        cycles = 1;
        caps = true;
        resolutionX = 16;
        resolutionY = 2;
        center = true;
        offset = 0;
        axis = Axis.Y;
    }

    [Ignore]
    public override string PrimitiveType => "Cylinder";

    public bool Equals(Cylinder o)
    {
        if (o == null)
            return false;

        return radius1 == o.radius1 && radius2 == o.radius2 && length == o.length && cycles == o.cycles && caps == o.caps &&
            resolutionX == o.resolutionX && resolutionY == o.resolutionY && center == o.center && offset == o.offset && axis == o.axis;
    }
}
