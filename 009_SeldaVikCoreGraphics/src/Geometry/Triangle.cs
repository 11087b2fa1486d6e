/*
 * Describes one triangle by three explicit corner points, and each setter notifies only on change.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry;

public class Triangle : PrimitiveDescriptorBase
{
    Vector3 p1;
    public Vector3 P1 { get => p1; set { if (p1 != value) { p1 = value; RaisePropertyChanged(); } } }
    Vector3 p2;
    public Vector3 P2 { get => p2; set { if (p2 != value) { p2 = value; RaisePropertyChanged(); } } }
    Vector3 p3;
    public Vector3 P3 { get => p3; set { if (p3 != value) { p3 = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// The default corners lie in the z = 0 plane, with the base running from x = -0.5 to 0.5 and
    /// the apex at y = 0.5.
    /// </summary>
    public Triangle()
    {
        p1 = new(-0.5f, 0, 0);
        p2 = new(0.5f, 0, 0);
        p3 = new(0, 0.5f, 0);
    }

    public override string PrimitiveType => "Triangle";
}
