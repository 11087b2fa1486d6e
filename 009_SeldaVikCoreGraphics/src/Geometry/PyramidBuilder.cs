using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// A square base at -Height/2 whose corners lie on the circle of BaseRadius about Y, on the
    /// diagonals, and an apex at +Height/2. The four sides have three vertices each and the base
    /// four, so each face gets its own flat normal; faces are wound so that the right-hand normal
    /// points outwards.
    /// </summary>
    public class PyramidBuilder : IGeometryBuilder<Pyramid>
    {
        public PrimitiveInfo GetPrimitiveInfo(Pyramid descriptor)
        {
            float half = descriptor.BaseRadius * (float)Math.Sqrt(0.5);
            float h = descriptor.Height * 0.5f;
            var a = new Vector3(-half, -h, -half);
            var b = new Vector3(half, h, half);
            return new PrimitiveInfo(16, 18, new BoundingBox(Vector3.Min(a, b), Vector3.Max(a, b)));
        }

        public void Construct(Pyramid descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            float half = descriptor.BaseRadius * (float)Math.Sqrt(0.5);
            float h = descriptor.Height * 0.5f;
            var apex = new Vector3(0, h, 0);
            // Anticlockwise seen from above.
            var corners = new[]
            {
                new Vector3(half, -h, half), new Vector3(half, -h, -half),
                new Vector3(-half, -h, -half), new Vector3(-half, -h, half),
            };

            int index = 0;
            for (int i = 0; i < 4; i++)
            {
                var p0 = corners[i];
                var p1 = corners[(i + 1) % 4];
                var normal = Vector3.Normalize(Vector3.Cross(p1 - p0, apex - p0));
                if (Vector3.Dot(normal, p0 + p1 + apex) < 0)
                {
                    normal = -normal;
                    var swap = p0; p0 = p1; p1 = swap;
                }
                appendVertex(p0, normal, new Vector2(0, 1));
                appendVertex(p1, normal, new Vector2(1, 1));
                appendVertex(apex, normal, new Vector2(0.5f, 0));
                appendTriangle(new Int3(index, index + 1, index + 2));
                index += 3;
            }

            var down = new Vector3(0, -1, 0);
            bool flip = Vector3.Dot(Vector3.Cross(corners[1] - corners[0], corners[2] - corners[0]), down) < 0;
            for (int i = 0; i < 4; i++)
                appendVertex(corners[i], down, new Vector2(corners[i].X >= 0 ? 1 : 0, corners[i].Z >= 0 ? 0 : 1));
            appendTriangle(flip ? new Int3(index, index + 2, index + 1) : new Int3(index, index + 1, index + 2));
            appendTriangle(flip ? new Int3(index, index + 3, index + 2) : new Int3(index, index + 2, index + 3));
        }
    }
}
