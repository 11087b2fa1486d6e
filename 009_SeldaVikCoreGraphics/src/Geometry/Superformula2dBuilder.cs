using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Laid out as DiscBuilder lays out a Disc, with both radii scaled at each angle φ by the
    /// superformula r(φ) = (|cos(Mφ/4) / A|^N2 + |sin(Mφ/4) / B|^N3)^(-1/N1).
    /// </summary>
    public class Superformula2dBuilder : IGeometryBuilder<Superformula2d>
    {
        public PrimitiveInfo GetPrimitiveInfo(Superformula2d descriptor)
        {
            int resolution = descriptor.Resolution;
            float max = 0;
            for (int i = 0; i <= resolution; i++)
                max = Math.Max(max, Radius(descriptor, Angle(descriptor, i)));
            var extent = new Vector3(descriptor.OuterRadius * max, descriptor.OuterRadius * max, 0);
            return new PrimitiveInfo((resolution + 1) * 2, resolution * 6, new BoundingBox(-extent, extent));
        }

        public void Construct(Superformula2d descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            int resolution = descriptor.Resolution;
            float inner = descriptor.InnerRadius;
            float outer = descriptor.OuterRadius;
            Vector3 normal = new Vector3(0, 0, -1);

            for (int i = 0; i <= resolution; i++)
            {
                float t = (float)i / resolution;
                double angle = Angle(descriptor, i);
                float r = Radius(descriptor, angle);
                float x = (float)Math.Cos(angle) * r;
                float y = (float)Math.Sin(angle) * r;

                Vector3 pInner = new Vector3(x * inner, y * inner, 0);
                Vector3 pOuter = new Vector3(x * outer, y * outer, 0);
                if (descriptor.Flat)
                {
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
                appendTriangle(new Int3(a, a + 1, a + 3));
                appendTriangle(new Int3(a, a + 3, a + 2));
            }
        }

        /// <summary>
        /// Phase and Cycles are in turns, as for Disc.
        /// </summary>
        static double Angle(Superformula2d descriptor, int i)
        {
            return 2 * Math.PI * (descriptor.Phase + (double)i / descriptor.Resolution * descriptor.Cycles);
        }

        static float Radius(Superformula2d descriptor, double angle)
        {
            double q = descriptor.M * angle / 4;
            double c = Math.Pow(Math.Abs(Math.Cos(q) / descriptor.A), descriptor.N2);
            double s = Math.Pow(Math.Abs(Math.Sin(q) / descriptor.B), descriptor.N3);
            return (float)Math.Pow(c + s, -1.0 / descriptor.N1);
        }
    }
}
