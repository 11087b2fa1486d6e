using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A ring like Disc given a thickness: Extrude along Axis, closed by the front and back faces and
/// by the outer and inner walls.
/// </summary>
public class DiscZ : PrimitiveDescriptorBase, IEquatable<DiscZ>
{
    float phase;
    float cycles;
    float innerradius;
    float outerradius;
    bool flat;
    int resolution;
    float extrude;
    Axis axis;

    public float Phase { get => phase; set { if (phase != value) { phase = value; RaisePropertyChanged(); } } }

    public float Cycles { get => cycles; set { if (cycles != value) { cycles = value; RaisePropertyChanged(); } } }

    [Name("Inner Radius")]
    public float InnerRadius { get => innerradius; set { if (innerradius != value) { innerradius = value; RaisePropertyChanged(); } } }

    [Name("Outer Radius")]
    public float OuterRadius { get => outerradius; set { if (outerradius != value) { outerradius = value; RaisePropertyChanged(); } } }

    public bool Flat { get => flat; set { if (flat != value) { flat = value; RaisePropertyChanged(); } } }

    public int Resolution { get => resolution; set { if (resolution != value) { resolution = value; RaisePropertyChanged(); } } }

    public float Extrude { get => extrude; set { if (extrude != value) { extrude = value; RaisePropertyChanged(); } } }

    public Axis Axis { get => axis; set { if (axis != value) { axis = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// A full disc of outer radius 0.5 with no hole, sampled at 20 points, 0.5 thick along Z.
    /// </summary>
    public DiscZ()
    {
        phase = 0;
        cycles = 1;
        innerradius = 0;
        outerradius = 0.5f;
        flat = true;
        resolution = 20;
        extrude = 0.5f;
        axis = Axis.Z;
    }

    [Ignore]
    public override string PrimitiveType => "DiscZ";

    public bool Equals(DiscZ o)
    {
        if (o == null)
            return false;

        return Cycles == o.Cycles && Flat == o.Flat && InnerRadius == o.InnerRadius && Phase == o.Phase && Resolution == o.Resolution
            && OuterRadius == o.OuterRadius && Extrude == o.Extrude && Axis == o.Axis;
    }
}
