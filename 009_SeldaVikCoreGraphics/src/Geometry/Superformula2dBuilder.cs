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
            DiscBuilder.AppendRing(descriptor.Resolution, descriptor.InnerRadius, descriptor.OuterRadius, descriptor.Flat,
                i => Angle(descriptor, i), angle => Radius(descriptor, angle), appendVertex, appendTriangle);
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
