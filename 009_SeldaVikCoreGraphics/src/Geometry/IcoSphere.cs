using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A sphere built from an icosahedron whose faces are split in four Subdivisions times, every new
/// point pushed out to Radius.
/// </summary>
public class IcoSphere : PrimitiveDescriptorBase, IEquatable<IcoSphere>
{
    float radius;
    int subdivisions;

    public float Radius { get => radius; set { if (radius != value) { radius = value; RaisePropertyChanged(); } } }
    public int Subdivisions { get => subdivisions; set { if (subdivisions != value) { subdivisions = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// Radius 0.5 with one subdivision, as the library operator defaults.
    /// </summary>
    public IcoSphere()
    {
        radius = 0.5f;
        subdivisions = 1;
    }

    [Ignore]
    public override string PrimitiveType => "IcoSphere";

    public bool Equals(IcoSphere o)
    {
        if (o == null)
            return false;

        return radius == o.radius && subdivisions == o.subdivisions;
    }
}
