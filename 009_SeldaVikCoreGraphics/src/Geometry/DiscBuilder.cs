using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// A flat ring in PlaneAxis (XY facing -Z; the normal and winding in the other planes as
    /// RoundRectangleBuilder's): Resolution+1 points on the inner and on the outer
    /// circle, from Phase around Cycles turns, joined by two triangles per step. With Flat the
    /// texture is laid over the disc as a square; otherwise u runs around and v across the ring.
    /// </summary>
    public class DiscBuilder : IGeometryBuilder<Disc>
    {
        public PrimitiveInfo GetPrimitiveInfo(Disc descriptor)
        {
            int resolution = descriptor.Resolution;
            var extent = descriptor.PlaneAxis.RemapFromXY(descriptor.OuterRadius, descriptor.OuterRadius);
            return new PrimitiveInfo((resolution + 1) * 2, resolution * 6, new BoundingBox(-extent, extent));
        }

        public void Construct(Disc descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            PlaneAxis axis = descriptor.PlaneAxis;
            Vector3 normal = new Vector3(0, 0, -1);
            if (axis == PlaneAxis.XZ) normal = Vector3.Up;
            else if (axis == PlaneAxis.YZ) normal = Vector3.Right;
            bool anticlockwise = Vector3.Dot(Vector3.Cross(axis.RemapFromXY(1, 0), axis.RemapFromXY(0, 1)), normal) > 0;

            // Phase and Cycles are in turns, so a phase of 0.25 starts a quarter turn round.
            AppendRing(descriptor.Resolution, descriptor.InnerRadius, descriptor.OuterRadius, descriptor.Flat,
                i => 2 * Math.PI * (descriptor.Phase + (float)i / descriptor.Resolution * descriptor.Cycles), angle => 1,
                (p, n, uv) => appendVertex(axis.RemapFromXY(p.X, p.Y), normal, uv),
                t => appendTriangle(anticlockwise ? new Int3(t.X, t.Z, t.Y) : t));
        }

        /// <summary>
        /// The ring of a disc-like shape: at each step i of resolution the point at angleAt(i), scaled by
        /// scale(angle), on the inner and on the outer radius; two triangles per step.
        /// </summary>
        internal static void AppendRing(int resolution, float inner, float outer, bool flat, Func<int, double> angleAt, Func<double, float> scale,
            Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            Vector3 normal = new Vector3(0, 0, -1);

            for (int i = 0; i <= resolution; i++)
            {
                float t = (float)i / resolution;
                double angle = angleAt(i);
                float r = scale(angle);
                float x = (float)Math.Cos(angle) * r;
                float y = (float)Math.Sin(angle) * r;

                Vector3 pInner = new Vector3(x * inner, y * inner, 0);
                Vector3 pOuter = new Vector3(x * outer, y * outer, 0);

                if (flat)
                {
                    // The square texture covers the outer circle, v pointing down.
                    appendVertex(pInner, normal, new Vector2(0.5f + pInner.X / (2 * outer), 0.5f - pInner.Y / (2 * outer)));
                    appendVertex(pOuter, normal, new Vector2(0.5f + pOuter.X / (2 * outer), 0.5f - pOuter.Y / (2 * outer)));
                }
                else
                {
                    appendVertex(pInner, normal, new Vector2(t, 0));
                    appendVertex(pOuter, normal, new Vector2(t, 1));
                }
            }

            for (int i = 0; i < resolution; i++)
            {
                int a = i * 2;
                appendTriangle(new Int3(a, a + 3, a + 1));
                appendTriangle(new Int3(a, a + 2, a + 3));
            }
        }
    }
}
