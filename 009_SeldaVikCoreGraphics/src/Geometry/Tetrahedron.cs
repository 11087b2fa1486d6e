/*
 * Describes a tetrahedron by its size alone, default 1 per axis; Equals compares Size exactly.
 */
using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public class Tetrahedron : SizeOnlyPrimitive, IEquatable<Tetrahedron>
{
    [Ignore]
    public override string PrimitiveType => "Tetrahedron";

    public bool Equals(Tetrahedron other)
    {
        return this.Size == other.Size;
    }
}
