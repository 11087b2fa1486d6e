using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// The outline runs anticlockwise from the corner at (+X, +Y): each corner holds
    /// CornerResolution+1 points on its quarter arc, and the straight sides join the last point
    /// of one corner to the first of the next. With EnableCenter a fan from a centre vertex fills
    /// the shape; otherwise each outline point is paired with its arc centre and two triangles
    /// join each pair to the next. The normal and winding follow IcoGridBuilder; the texture
    /// covers the whole shape.
    /// </summary>
    public class RoundRectangleBuilder : IGeometryBuilder<RoundRectangle>
    {
        public PrimitiveInfo GetPrimitiveInfo(RoundRectangle descriptor)
        {
            int points = OutlineCount(descriptor.CornerResolution);
            var extent = descriptor.InnerRadius + new Vector2(descriptor.OuterRadius);
            var a = descriptor.PlaneAxis.RemapFromXY(-extent.X, -extent.Y);
            var b = descriptor.PlaneAxis.RemapFromXY(extent.X, extent.Y);
            var box = new BoundingBox(Vector3.Min(a, b), Vector3.Max(a, b));
            return descriptor.EnableCenter
                ? new PrimitiveInfo(points + 1, points * 3, box)
                : new PrimitiveInfo(points * 2, points * 6, box);
        }

        public void Construct(RoundRectangle descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            PlaneAxis axis = descriptor.PlaneAxis;
            Vector3 normal = new Vector3(0, 0, -1);
            if (axis == PlaneAxis.XZ) normal = Vector3.Up;
            else if (axis == PlaneAxis.YZ) normal = Vector3.Right;
            bool anticlockwise = Vector3.Dot(Vector3.Cross(axis.RemapFromXY(1, 0), axis.RemapFromXY(0, 1)), normal) > 0;

            var inner = descriptor.InnerRadius;
            float outer = descriptor.OuterRadius;
            var extent = inner + new Vector2(outer);
            Func<Vector2, Vector2> uv = p => new Vector2(0.5f + p.X / (2 * extent.X), 0.5f - p.Y / (2 * extent.Y));

            AppendFace(descriptor.CornerResolution, inner, outer, descriptor.EnableCenter, anticlockwise, 0,
                p => appendVertex(axis.RemapFromXY(p.X, p.Y), normal, uv(p)), appendTriangle);
        }

        /// <summary>
        /// Appends the vertices and triangles of one face; anticlockwise tells whether triangles
        /// turning anticlockwise in the plane face the right way. Returns the vertices appended.
        /// </summary>
        internal static int AppendFace(int cornerResolution, Vector2 inner, float outer, bool enableCenter, bool anticlockwise,
            int index, Action<Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            int points = OutlineCount(cornerResolution);
            Action<int, int, int> triangle = (a, b, c) => appendTriangle(anticlockwise ? new Int3(a, b, c) : new Int3(a, c, b));

            if (enableCenter)
            {
                appendVertex(Vector2.Zero);
                for (int i = 0; i < points; i++)
                    appendVertex(OutlinePoint(cornerResolution, inner, outer, i, out _));
                for (int i = 0; i < points; i++)
                    triangle(index, index + 1 + i, index + 1 + (i + 1) % points);
                return points + 1;
            }

            for (int i = 0; i < points; i++)
            {
                var p = OutlinePoint(cornerResolution, inner, outer, i, out var centre);
                appendVertex(centre);
                appendVertex(p);
            }
            for (int i = 0; i < points; i++)
            {
                int a = index + i * 2;
                int b = index + (i + 1) % points * 2;
                triangle(a, a + 1, b + 1);
                triangle(a, b + 1, b);
            }
            return points * 2;
        }

        internal static int OutlineCount(int cornerResolution)
        {
            return (cornerResolution + 1) * 4;
        }

        /// <summary>
        /// Point i of the outline, with the centre of its corner arc.
        /// </summary>
        internal static Vector2 OutlinePoint(int cornerResolution, Vector2 inner, float outer, int i, out Vector2 centre)
        {
            int corner = i / (cornerResolution + 1);
            int step = i % (cornerResolution + 1);
            double angle = Math.PI * 0.5 * (corner + (cornerResolution > 0 ? (double)step / cornerResolution : 0));
            centre = new Vector2(corner == 0 || corner == 3 ? inner.X : -inner.X, corner < 2 ? inner.Y : -inner.Y);
            return centre + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * outer;
        }
    }
}
