using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// A box of Size whose bottom face (at -Size.Y/2) is scaled by BottomScale and moved by
    /// BottomShift, and whose top face is scaled by TopScale and moved by TopShift. Six faces of
    /// four vertices each, so that each gets its own flat normal and the full UV square, wound so
    /// that the right-hand normal points away from the centre.
    /// </summary>
    public class ParallelogramBuilder : IGeometryBuilder<Parallelogram>
    {
        static readonly Vector2[] Footprint = { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };

        public PrimitiveInfo GetPrimitiveInfo(Parallelogram descriptor)
        {
            return new PrimitiveInfo(24, 36, BoundingBox.FromPoints(Corners(descriptor)));
        }

        public void Construct(Parallelogram descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var c = Corners(descriptor);
            var centre = Vector3.Zero;
            foreach (var p in c)
                centre += p / c.Length;

            int index = 0;
            AppendFace(c[0], c[1], c[2], c[3], centre, ref index, appendVertex, appendTriangle);
            AppendFace(c[4], c[5], c[6], c[7], centre, ref index, appendVertex, appendTriangle);
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) % 4;
                AppendFace(c[i], c[j], c[j + 4], c[i + 4], centre, ref index, appendVertex, appendTriangle);
            }
        }

        /// <summary>
        /// The four bottom corners, then the four top corners above them.
        /// </summary>
        static Vector3[] Corners(Parallelogram descriptor)
        {
            var half = descriptor.Size * 0.5f;
            var corners = new Vector3[8];
            for (int i = 0; i < 4; i++)
            {
                var p = new Vector3(Footprint[i].X * half.X, 0, Footprint[i].Y * half.Z);
                corners[i] = (p + new Vector3(0, -half.Y, 0)) * descriptor.BottomScale + descriptor.BottomShift;
                corners[i + 4] = (p + new Vector3(0, half.Y, 0)) * descriptor.TopScale + descriptor.TopShift;
            }
            return corners;
        }

        static void AppendFace(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 centre, ref int index,
            Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var normal = Vector3.Normalize(Vector3.Cross(p2 - p0, p3 - p1));
            if (Vector3.Dot(normal, (p0 + p1 + p2 + p3) * 0.25f - centre) < 0)
            {
                normal = -normal;
                var swap = p1; p1 = p3; p3 = swap;
            }
            appendVertex(p0, normal, new Vector2(0, 1));
            appendVertex(p1, normal, new Vector2(1, 1));
            appendVertex(p2, normal, new Vector2(1, 0));
            appendVertex(p3, normal, new Vector2(0, 0));
            appendTriangle(new Int3(index, index + 1, index + 2));
            appendTriangle(new Int3(index, index + 2, index + 3));
            index += 4;
        }
    }
}
