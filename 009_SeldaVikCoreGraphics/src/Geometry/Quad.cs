/*
 * Describes a flat rectangle by a 2D size and the axis plane it lies in; setters notify only on
 * change, and Equals compares both values and returns false for null.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public class Quad : PrimitiveDescriptorBase, IEquatable<Quad>
{
    Vector2 size;
    PlaneAxis planeAxis;

    /// <summary>
    /// Chains to the Vector2 constructor, which gives a 1 by 1 quad in the XY plane.
    /// </summary>
    public Quad() : this(new Vector2(1))
    { }

    public Quad(Vector2 size)
    {
        this.size = size;
        this.planeAxis = PlaneAxis.XY;
    }

    /// <summary>
    /// A single float gives a square, with the same value on both axes.
    /// </summary>
    public Quad(float size) : this(new Vector2(size))
    { }

    public Vector2 Size { get => size; set { if (size != value) { size = value; RaisePropertyChanged(); } } }
    [Name("Plane Axis")]
    public PlaneAxis PlaneAxis { get => planeAxis; set { if (planeAxis != value) { planeAxis = value; RaisePropertyChanged(); } } }

    [Ignore]
    public override string PrimitiveType => "Quad";

    public bool Equals(Quad o)
    {
        if (o == null)
            return false;

        return Size == o.Size && planeAxis == o.planeAxis;
    }
}
