using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// An octahedron described only by its size: its corners lie on the axes at half the size.
/// Equality compares the size on all three axes.
/// </summary>
public class Octahedron : SizeOnlyPrimitive, IEquatable<Octahedron>
{
    [Ignore]
    public override string PrimitiveType => "Octahedron";

    public bool Equals(Octahedron other)
    {
        return this.Size == other.Size;
    }
}
