/*
 * Describes a 2D shape generated by the superformula: phase, cycles, inner and outer radius,
 * flatness and resolution, plus the six formula parameters. Setters notify only on change, and
 * Resolution also refuses values below 1. Equality is defined against two types. Against another
 * Superformula2d it covers all twelve values. Against a Disc it covers only the six values both
 * share.
 */
using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public class Superformula2d : PrimitiveDescriptorBase, IEquatable<Disc>, IEquatable<Superformula2d>
{
    float phase;
    float cycles;
    float innerradius;
    float outerradius;
    bool flat;
    int resolution;

    // Super formula parameters
    float a;
    float b;
    float m;
    float n1;
    float n2;
    float n3;

    /// <summary>Phase offset.</summary>
    public float Phase { get => phase; set { if (phase != value) { phase = value; RaisePropertyChanged(); } } }

    public float Cycles { get => cycles; set { if (cycles != value) { cycles = value; RaisePropertyChanged(); } } }

    public float InnerRadius { get => innerradius; set { if (innerradius != value) { innerradius = value; RaisePropertyChanged(); } } }

    /// <summary>Outer Radius.</summary>
    public float OuterRadius { get => outerradius; set { if (outerradius != value) { outerradius = value; RaisePropertyChanged(); } } }

    public bool Flat { get => flat; set { if (flat != value) { flat = value; RaisePropertyChanged(); } } }

    /// <summary>Super formula parameter a.</summary>
    public float A { get => a; set { if (a != value) { a = value; RaisePropertyChanged(); } } }

    /// <summary>Super formula parameter b.</summary>
    public float B { get => b; set { if (b != value) { b = value; RaisePropertyChanged(); } } }

    /// <summary>Super formula parameter m.</summary>
    public float M { get => m; set { if (m != value) { m = value; RaisePropertyChanged(); } } }

    /// <summary>Super formula parameter n1.</summary>
    public float N1 { get => n1; set { if (n1 != value) { n1 = value; RaisePropertyChanged(); } } }

    /// <summary>Super formula parameter n2.</summary>
    public float N2 { get => n2; set { if (n2 != value) { n2 = value; RaisePropertyChanged(); } } }

    /// <summary>Super formula parameter n3.</summary>
    public float N3 { get => n3; set { if (n3 != value) { n3 = value; RaisePropertyChanged(); } } }

    public int Resolution
    {
        get => resolution;
        set
        {
            if (resolution != value)
            {
                // Checked after the change test, so setting the current value never throws.
                // Otherwise a zero or negative value throws and the old value stays; for example,
                // setting -5 keeps 20.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("Resolution", "Must be greater than 0");
                resolution = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// Shape settings go through the setters, so the Resolution check runs. The formula parameters
    /// and the outer radius are written to the fields directly and raise nothing. Defaults are a =
    /// b = 1, m = 0, n1 = n2 = n3 = 1 and outer radius 1.
    /// </summary>
    public Superformula2d()
    {
        Phase = 0;
        Cycles = 1;
        InnerRadius = 0;
        Flat = true;
        Resolution = 20;
        m = 0;
        n1 = 1;
        n2 = 1;
        n3 = 1;
        a = 1;
        b = 1;
        outerradius = 1;

    }

    [Ignore]
    public override string PrimitiveType => "Superformula2d";

    /// <summary>
    /// Ignores A, B, M and N1 to N3, so any parameter values still match a Disc whose six shared
    /// properties are equal.
    /// </summary>
    public bool Equals(Disc o)
    {
        if (o == null)
            return false;

        return Cycles == o.Cycles && Flat == o.Flat && InnerRadius == o.InnerRadius && Phase == o.Phase && Resolution == o.Resolution && OuterRadius == o.OuterRadius;
    }

    public bool Equals(Superformula2d o)
    {
        if (o == null)
            return false;

        return Cycles == o.Cycles && Flat == o.Flat && InnerRadius == o.InnerRadius && Phase == o.Phase && Resolution == o.Resolution && OuterRadius == o.OuterRadius
            && A == o.A && B == o.B && M == o.M && N1 == o.N1 && N2 == o.N2 && N3 == o.N3;
    }
}
