using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Four vertices at ±Size/2 placed in PlaneAxis, with the normal of Grid and the full UV
    /// square (v = 0 at the top), and two triangles wound so that their right-hand normal is
    /// that normal.
    /// </summary>
    public class QuadBuilder : IGeometryBuilder<Quad>
    {
        public PrimitiveInfo GetPrimitiveInfo(Quad descriptor)
        {
            var half = descriptor.Size * 0.5f;
            var a = descriptor.PlaneAxis.RemapFromXY(-half.X, -half.Y);
            var b = descriptor.PlaneAxis.RemapFromXY(half.X, half.Y);
            return new PrimitiveInfo(4, 6, new BoundingBox(Vector3.Min(a, b), Vector3.Max(a, b)));
        }

        public void Construct(Quad descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            PlaneAxis axis = descriptor.PlaneAxis;
            var half = descriptor.Size * 0.5f;
            Vector3 normal = new Vector3(0, 0, -1);
            if (axis == PlaneAxis.XZ) normal = Vector3.Up;
            else if (axis == PlaneAxis.YZ) normal = Vector3.Right;
            bool anticlockwise = Vector3.Dot(Vector3.Cross(axis.RemapFromXY(1, 0), axis.RemapFromXY(0, 1)), normal) > 0;

            appendVertex(axis.RemapFromXY(-half.X, -half.Y), normal, new Vector2(0, 1));
            appendVertex(axis.RemapFromXY(half.X, -half.Y), normal, new Vector2(1, 1));
            appendVertex(axis.RemapFromXY(half.X, half.Y), normal, new Vector2(1, 0));
            appendVertex(axis.RemapFromXY(-half.X, half.Y), normal, new Vector2(0, 0));
            appendTriangle(anticlockwise ? new Int3(0, 1, 2) : new Int3(0, 2, 1));
            appendTriangle(anticlockwise ? new Int3(0, 2, 3) : new Int3(0, 3, 2));
        }
    }
}
