using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Four flat triangles on alternate corners of the box of ±Size/2, each with three vertices of
    /// its own so it gets its own face normal.
    /// </summary>
    public class TetrahedronBuilder : IGeometryBuilder<Tetrahedron>
    {
        static readonly Vector3[] Corners =
        {
            new Vector3(1, 1, 1), new Vector3(1, -1, -1), new Vector3(-1, 1, -1), new Vector3(-1, -1, 1),
        };

        public PrimitiveInfo GetPrimitiveInfo(Tetrahedron descriptor)
        {
            return new PrimitiveInfo(12, 12, new BoundingBox(descriptor.Size * -0.5f, descriptor.Size * 0.5f));
        }

        public void Construct(Tetrahedron descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var half = descriptor.Size * 0.5f;
            int index = 0;
            // Each face leaves out one corner.
            for (int skip = 0; skip < 4; skip++)
            {
                var p = new Vector3[3];
                for (int i = 0, k = 0; i < 4; i++)
                    if (i != skip)
                        p[k++] = Corners[i] * half;

                var normal = Vector3.Normalize(Vector3.Cross(p[1] - p[0], p[2] - p[0]));
                // Wound so the right-hand normal points away from the centre.
                if (Vector3.Dot(normal, p[0] + p[1] + p[2]) < 0)
                {
                    normal = -normal;
                    var swap = p[1]; p[1] = p[2]; p[2] = swap;
                }
                appendVertex(p[0], normal, new Vector2(0, 1));
                appendVertex(p[1], normal, new Vector2(0.5f, 0));
                appendVertex(p[2], normal, new Vector2(1, 1));
                appendTriangle(new Int3(index, index + 1, index + 2));
                index += 3;
            }
        }
    }
}
