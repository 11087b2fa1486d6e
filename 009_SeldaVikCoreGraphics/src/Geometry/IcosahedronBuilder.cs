using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Twenty flat triangles on the 12 corners (0, ±1, ±φ), (±1, ±φ, 0), (±φ, 0, ±1) scaled to just
    /// fit the box of ±Size/2; each face has three vertices of its own so it gets its own normal.
    /// </summary>
    public class IcosahedronBuilder : IGeometryBuilder<Icosahedron>
    {
        static readonly float Phi = (1f + (float)Math.Sqrt(5)) / 2f;

        internal static readonly Vector3[] Corners =
        {
            new Vector3(-1, Phi, 0), new Vector3(1, Phi, 0), new Vector3(-1, -Phi, 0), new Vector3(1, -Phi, 0),
            new Vector3(0, -1, Phi), new Vector3(0, 1, Phi), new Vector3(0, -1, -Phi), new Vector3(0, 1, -Phi),
            new Vector3(Phi, 0, -1), new Vector3(Phi, 0, 1), new Vector3(-Phi, 0, -1), new Vector3(-Phi, 0, 1),
        };

        internal static readonly Int3[] Faces =
        {
            new Int3(0, 11, 5), new Int3(0, 5, 1), new Int3(0, 1, 7), new Int3(0, 7, 10), new Int3(0, 10, 11),
            new Int3(1, 5, 9), new Int3(5, 11, 4), new Int3(11, 10, 2), new Int3(10, 7, 6), new Int3(7, 1, 8),
            new Int3(3, 9, 4), new Int3(3, 4, 2), new Int3(3, 2, 6), new Int3(3, 6, 8), new Int3(3, 8, 9),
            new Int3(4, 9, 5), new Int3(2, 4, 11), new Int3(6, 2, 10), new Int3(8, 6, 7), new Int3(9, 8, 1),
        };

        public PrimitiveInfo GetPrimitiveInfo(Icosahedron descriptor)
        {
            return new PrimitiveInfo(60, 60, new BoundingBox(descriptor.Size * -0.5f, descriptor.Size * 0.5f));
        }

        public void Construct(Icosahedron descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            // The corners reach ±φ, so dividing by φ brings them to ±1 before the size is applied.
            var scale = descriptor.Size * (0.5f / Phi);
            int index = 0;
            foreach (var f in Faces)
            {
                var a = Corners[f.X] * scale;
                var b = Corners[f.Y] * scale;
                var c = Corners[f.Z] * scale;
                var normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
                // Wound so the right-hand normal points away from the centre.
                if (Vector3.Dot(normal, a + b + c) < 0)
                {
                    normal = -normal;
                    var swap = b; b = c; c = swap;
                }
                appendVertex(a, normal, new Vector2(0, 1));
                appendVertex(b, normal, new Vector2(0.5f, 0));
                appendVertex(c, normal, new Vector2(1, 1));
                appendTriangle(new Int3(index, index + 1, index + 2));
                index += 3;
            }
        }
    }
}
