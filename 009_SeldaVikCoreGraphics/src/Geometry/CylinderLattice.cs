/*
 * Holds the settings for a row of cylinders and reports changes to them: each setter compares the
 * new value with its backing field and calls RaisePropertyChanged only when they differ, so
 * assigning an unchanged value raises nothing. The constructor writes the fields directly, so the
 * defaults raise no notice, and Equals compares all ten fields one by one.
 */
using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// Count cylinders of one Radius and Length side by side, parallel to Axis: the first at Start
/// across the axis and each next one RepeatStep further, Center and Offset placing them along the
/// axis as for Cylinder.
/// </summary>
public class CylinderLattice : PrimitiveDescriptorBase, IEquatable<CylinderLattice>
{
    float radius;
    float length;
    bool caps;
    int resolution;
    int count;
    bool center;
    float offset;
    float start;
    float repeatStep;
    Axis axis;

    public float Radius { get => radius; set { if (radius != value) { radius = value; RaisePropertyChanged(); } } }

    public float Length { get => length; set { if (length != value) { length = value; RaisePropertyChanged(); } } }

    public bool Caps { get => caps; set { if (caps != value) { caps = value; RaisePropertyChanged(); } } }

    public int Resolution { get => resolution; set { if (resolution != value) { resolution = value; RaisePropertyChanged(); } } }

    public int Count { get => count; set { if (count != value) { count = value; RaisePropertyChanged(); } } }

    public bool Center { get => center; set { if (center != value) { center = value; RaisePropertyChanged(); } } }

    public float Offset { get => offset; set { if (offset != value) { offset = value; RaisePropertyChanged(); } } }

    public float Start { get => start; set { if (start != value) { start = value; RaisePropertyChanged(); } } }

    [Name("Repeat Step")]
    public float RepeatStep { get => repeatStep; set { if (repeatStep != value) { repeatStep = value; RaisePropertyChanged(); } } }

    public Axis Axis { get => axis; set { if (axis != value) { axis = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// The defaults give two capped cylinders of radius 0.5 and length 1, standing along Y at x = 0
    /// and x = 1 and centred on the origin, with 16 steps around.
    /// </summary>
    public CylinderLattice()
    {
        radius = 0.5f;
        length = 1;
        caps = true;
        resolution = 16;
        count = 2;
        center = true;
        offset = 0;
        start = 0;
        repeatStep = 1;
        axis = Axis.Y;
    }

    [Ignore]
    public override string PrimitiveType => "CylinderLattice";

    public bool Equals(CylinderLattice o)
    {
        // A null argument is never equal. Floats are compared exactly, so values that differ only
        // by rounding count as different.
        if (o == null)
            return false;

        return radius == o.radius && length == o.length && caps == o.caps && resolution == o.resolution && count == o.count
            && center == o.center && offset == o.offset && start == o.start && repeatStep == o.repeatStep && axis == o.axis;
    }
}
