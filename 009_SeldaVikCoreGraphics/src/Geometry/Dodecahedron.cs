using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A regular dodecahedron described only by its size: it just fits the box of ±Size/2.
/// Equality compares the size on all three axes.
/// </summary>
public class Dodecahedron : SizeOnlyPrimitive, IEquatable<Dodecahedron>
{
    [Ignore]
    public override string PrimitiveType => "Dodecahedron";

    public bool Equals(Dodecahedron other)
    {
        return this.Size == other.Size;
    }
}
