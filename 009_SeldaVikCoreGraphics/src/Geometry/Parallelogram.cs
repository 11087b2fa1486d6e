/*
 * Describes a parallelogram-style solid by a 3D size plus separate shift and scale vectors for its
 * top and bottom, and each setter raises PropertyChanged only when the value actually changes.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public class Parallelogram : SizeOnlyPrimitive, IEquatable<Parallelogram>
{
    Vector3 topShift;
    Vector3 bottomShift;
    Vector3 topScale;
    Vector3 bottomScale;

    public Vector3 BottomShift { get => bottomShift; set { if (bottomShift != value) { bottomShift = value; RaisePropertyChanged(); } } }
    public Vector3 TopShift { get => topShift; set { if (topShift != value) { topShift = value; RaisePropertyChanged(); } } }
    public Vector3 BottomScale { get => bottomScale; set { if (bottomScale != value) { bottomScale = value; RaisePropertyChanged(); } } }
    public Vector3 TopScale { get => topScale; set { if (topScale != value) { topScale = value; RaisePropertyChanged(); } } }

    [Ignore]
    public override string PrimitiveType => "Parallelogram";

    public Parallelogram(Vector3 size) : base(size)
    {}

    public Parallelogram(float size) : base(new Vector3(size))
    { }

    /// <summary>
    /// Uses the base default size of 1 on each axis, and the shifts and scales start as zero
    /// vectors.
    /// </summary>
    public Parallelogram()
    { }

    /// <summary>
    /// Compares the size and all four vectors by exact component equality.
    /// </summary>
    public bool Equals(Parallelogram other)
    {
        return Size == other.Size && bottomShift == other.bottomShift && topShift == other.topShift
            && bottomScale == other.bottomScale && topScale == other.topScale;
    }
}
