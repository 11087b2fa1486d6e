using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// The triangle form of the tube of CylinderQuadBuilder. With Caps set, each end ring is
    /// closed by a fan around its centre, on vertices of its own facing out along the axis.
    /// </summary>
    public class CylinderBuilder : IGeometryBuilder<Cylinder>
    {
        /// <summary>
        /// The counts are left to Construct, because caps add vertices.
        /// </summary>
        public PrimitiveInfo GetPrimitiveInfo(Cylinder descriptor)
        {
            return PrimitiveInfo.Unknown;
        }

        public void Construct(Cylinder descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            int resX = descriptor.ResolutionX;
            int resY = descriptor.ResolutionY;
            var positions = new Vector3[resX * (resY + 1)];
            int counter = 0;

            new CylinderQuadBuilder().Construct(descriptor,
                (p, n, uv) => { positions[counter++] = p; appendVertex(p, n, uv); },
                q =>
                {
                    // The tube quads list a ring edge and then the edge above it, in strip order.
                    appendTriangle(new Int3(q.X, q.Y, q.Z));
                    appendTriangle(new Int3(q.Z, q.Y, q.W));
                });

            if (!descriptor.Caps)
                return;

            // The first ring is the start of the tube and the last ring its end; the axis runs
            // from one ring centre to the other.
            Vector3 start = RingCenter(positions, 0, resX);
            Vector3 end = RingCenter(positions, resY * resX, resX);
            Vector3 axis = end - start;
            axis = axis.LengthSquared() > 0 ? Vector3.Normalize(axis) : Vector3.UnitY;

            AppendCap(positions, 0, resX, start, -axis, counter, appendVertex, appendTriangle, false);
            AppendCap(positions, resY * resX, resX, end, axis, counter + resX + 1, appendVertex, appendTriangle, true);
        }

        static Vector3 RingCenter(Vector3[] positions, int first, int count)
        {
            Vector3 sum = Vector3.Zero;
            for (int i = 0; i < count; i++)
                sum += positions[first + i];
            return sum / count;
        }

        /// <summary>
        /// Appends the centre, then the ring again, and one triangle per ring edge. Like the tube,
        /// each cap is wound so its normal by the right-hand rule points out; the rings run the same
        /// way, so the end cap takes the reverse order.
        /// </summary>
        static void AppendCap(Vector3[] positions, int first, int count, Vector3 center, Vector3 normal, int baseIndex,
            Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle, bool reverse)
        {
            appendVertex(center, normal, new Vector2(0.5f, 0.5f));
            for (int i = 0; i < count; i++)
            {
                float angle = (float)(2 * Math.PI * i / count);
                appendVertex(positions[first + i], normal, new Vector2(0.5f + 0.5f * (float)Math.Cos(angle), 0.5f + 0.5f * (float)Math.Sin(angle)));
            }
            for (int i = 0; i < count; i++)
            {
                int a = baseIndex + 1 + i;
                int b = baseIndex + 1 + (i + 1) % count;
                appendTriangle(reverse ? new Int3(baseIndex, b, a) : new Int3(baseIndex, a, b));
            }
        }
    }
}
