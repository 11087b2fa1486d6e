/*
 * Describes a pyramid by base radius and height, defaulting to 0.5 and 1; setters notify only on
 * change, and Equals compares both values exactly and returns false for null.
 */
using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public class Pyramid : PrimitiveDescriptorBase, IEquatable<Pyramid>
{
    float baseRadius;
    float height;

    public float BaseRadius { get => baseRadius; set { if (baseRadius != value) { baseRadius = value; RaisePropertyChanged(); } } }
    public float Height { get => height; set { if (height != value) { height = value; RaisePropertyChanged(); } } }
    public Pyramid()
    {
        baseRadius = 0.5f;
        height = 1;
    }

    [Ignore]
    public override string PrimitiveType => "Pyramid";

    public bool Equals(Pyramid o)
    {
        if (o == null)
            return false;

        return baseRadius == o.baseRadius && height == o.height;
    }
}
