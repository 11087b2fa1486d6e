using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// An extruded ring: four bands of Resolution+1 vertex pairs from Phase around Cycles turns,
    /// two triangles per step each: the front face at -Extrude/2 facing back along the axis, the
    /// back face at +Extrude/2, the outer wall facing out and the inner wall facing in. The ring is
    /// built about Z and then turned so that Z lies along Axis. With Flat the faces take the
    /// texture as a square over the outer circle; otherwise u runs around and v across every band.
    /// </summary>
    public class DiscZBuilder : IGeometryBuilder<DiscZ>
    {
        public PrimitiveInfo GetPrimitiveInfo(DiscZ descriptor)
        {
            int resolution = descriptor.Resolution;
            var extent = Turn(new Vector3(descriptor.OuterRadius, descriptor.OuterRadius, descriptor.Extrude * 0.5f), descriptor.Axis);
            extent = new Vector3(Math.Abs(extent.X), Math.Abs(extent.Y), Math.Abs(extent.Z));
            return new PrimitiveInfo((resolution + 1) * 8, resolution * 24, new BoundingBox(-extent, extent));
        }

        public void Construct(DiscZ descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            float inner = descriptor.InnerRadius;
            float outer = descriptor.OuterRadius;
            float half = descriptor.Extrude * 0.5f;
            int index = 0;

            // Each band: (first radius, first depth) to (second radius, second depth) per step,
            // with the sign of its normal: along the axis for the faces, out from it for the walls.
            AppendBand(descriptor, inner, -half, outer, -half, -1, ref index, appendVertex, appendTriangle);
            AppendBand(descriptor, inner, half, outer, half, 1, ref index, appendVertex, appendTriangle);
            AppendBand(descriptor, outer, -half, outer, half, 1, ref index, appendVertex, appendTriangle);
            AppendBand(descriptor, inner, -half, inner, half, -1, ref index, appendVertex, appendTriangle);
        }

        static void AppendBand(DiscZ descriptor, float radius0, float depth0, float radius1, float depth1, int sign, ref int index,
            Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            int resolution = descriptor.Resolution;
            bool face = depth0 == depth1;

            for (int i = 0; i <= resolution; i++)
            {
                float t = (float)i / resolution;
                // Phase and Cycles are in turns, as for Disc.
                double angle = 2 * Math.PI * (descriptor.Phase + t * descriptor.Cycles);
                float x = (float)Math.Cos(angle);
                float y = (float)Math.Sin(angle);

                var normal = face ? new Vector3(0, 0, sign) : new Vector3(x * sign, y * sign, 0);
                var p0 = new Vector3(x * radius0, y * radius0, depth0);
                var p1 = new Vector3(x * radius1, y * radius1, depth1);
                Vector2 uv0, uv1;
                if (face && descriptor.Flat)
                {
                    float outer = 2 * descriptor.OuterRadius;
                    uv0 = new Vector2(0.5f + p0.X / outer, 0.5f - p0.Y / outer);
                    uv1 = new Vector2(0.5f + p1.X / outer, 0.5f - p1.Y / outer);
                }
                else
                {
                    uv0 = new Vector2(t, 0);
                    uv1 = new Vector2(t, 1);
                }
                appendVertex(Turn(p0, descriptor.Axis), Turn(normal, descriptor.Axis), uv0);
                appendVertex(Turn(p1, descriptor.Axis), Turn(normal, descriptor.Axis), uv1);
            }

            // The right-hand normal of (0, 1, 3) runs along +Z on a face and in towards the axis
            // on a wall; the winding is turned round where the band's normal is the other way.
            bool flip = face ? sign < 0 : sign > 0;
            for (int i = 0; i < resolution; i++)
            {
                int a = index + i * 2;
                if (flip)
                {
                    appendTriangle(new Int3(a, a + 3, a + 1));
                    appendTriangle(new Int3(a, a + 2, a + 3));
                }
                else
                {
                    appendTriangle(new Int3(a, a + 1, a + 3));
                    appendTriangle(new Int3(a, a + 3, a + 2));
                }
            }
            index += (resolution + 1) * 2;
        }

        /// <summary>
        /// A rotation taking Z to the given axis.
        /// </summary>
        static Vector3 Turn(Vector3 v, Axis axis)
        {
            switch (axis)
            {
                case Axis.X: return new Vector3(v.Z, v.Y, -v.X);
                case Axis.Y: return new Vector3(v.X, v.Z, -v.Y);
                default: return v;
            }
        }
    }
}
