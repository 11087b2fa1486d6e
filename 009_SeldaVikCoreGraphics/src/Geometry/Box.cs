using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// An axis-aligned box centred on the origin, described only by its size. Equality compares the
/// size on all three axes.
/// </summary>
public class Box : SizeOnlyPrimitive, IEquatable<Box>
{
    public Box()
    { }

    public Box(Vector3 size) : base(size)
    { }

    public Box(float size) : base(size)
    { }

    [Ignore]
    public override string PrimitiveType => "Box";

    public bool Equals(Box other)
    {
        if (other == null)
            return false;

        return this.Size == other.Size;
    }
}
