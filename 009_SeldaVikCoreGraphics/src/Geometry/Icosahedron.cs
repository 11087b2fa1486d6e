using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A regular icosahedron described only by its size: it just fits the box of ±Size/2.
/// Equality compares the size on all three axes.
/// </summary>
public class Icosahedron : SizeOnlyPrimitive, IEquatable<Icosahedron>
{
    [Ignore]
    public override string PrimitiveType => "Icosahedron";

    public bool Equals(Icosahedron other)
    {
        return this.Size == other.Size;
    }
}
