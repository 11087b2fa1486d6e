/*
 * Base for primitives described by a single 3D size: the float constructor makes a uniform size,
 * the default is 1 on each axis, and the hash code depends on the size alone.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry;

public abstract class SizeOnlyPrimitive : PrimitiveDescriptorBase
{
    Vector3 size;

    public Vector3 Size { get => size; set { if (size != value) { size = value; RaisePropertyChanged(); } } }

    public SizeOnlyPrimitive(Vector3 size)
    {
        this.size = size;
    }

    public SizeOnlyPrimitive(float size) : this(new Vector3(size, size, size))
    { }

    public SizeOnlyPrimitive() : this(1)
    { }

    public override int GetHashCode()
    {
        return size.GetHashCode();
    }
}
