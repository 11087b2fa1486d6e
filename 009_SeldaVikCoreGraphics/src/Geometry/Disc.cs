using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A flat ring between an inner and an outer radius, sampled at Resolution points around, with a
/// phase, a number of cycles and a flat texture flag, in the plane PlaneAxis.
/// </summary>
public class Disc : PrimitiveDescriptorBase, IEquatable<Disc>
{
    float phase;
    float cycles;
    float innerradius;
    float outerradius;
    bool flat;
    int resolution;
    PlaneAxis planeAxis;

    public float Phase { get => phase; set { if (phase != value) { phase = value; RaisePropertyChanged(); } } }

    public float Cycles { get => cycles; set { if (cycles != value) { cycles = value; RaisePropertyChanged(); } } }

    [Name("Inner Radius")]
    public float InnerRadius { get => innerradius; set { if (innerradius != value) { innerradius = value; RaisePropertyChanged(); } } }

    [Name("Outer Radius")]
    public float OuterRadius { get => outerradius; set { if (outerradius != value) { outerradius = value; RaisePropertyChanged(); } } }

    public bool Flat { get => flat; set { if (flat != value) { flat = value; RaisePropertyChanged(); } } }

    public int Resolution { get => resolution; set { if (resolution != value) { resolution = value; RaisePropertyChanged(); } } }

    public PlaneAxis PlaneAxis { get => planeAxis; set { if (planeAxis != value) { planeAxis = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// A full disc of outer radius 0.5 with no hole, sampled at 20 points.
    /// </summary>
    public Disc()
    {
        phase = 0;
        cycles = 1;
        innerradius = 0;
        outerradius = 0.5f;
        flat = true;
        resolution = 20;
        planeAxis = PlaneAxis.XY;
    }

    [Ignore]
    public override string PrimitiveType => "Disc";

    public bool Equals(Disc o)
    {
        if (o == null)
            return false;

        return Cycles == o.Cycles && Flat == o.Flat && InnerRadius == o.InnerRadius && Phase == o.Phase && Resolution == o.Resolution && OuterRadius == o.OuterRadius && PlaneAxis == o.PlaneAxis;
    }
}
