using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Eight flat triangles, one per octant, each with three vertices of its own so it gets its
    /// own face normal. The corners lie on the axes at ±Size/2.
    /// </summary>
    public class OctahedronBuilder : IGeometryBuilder<Octahedron>
    {
        public PrimitiveInfo GetPrimitiveInfo(Octahedron descriptor)
        {
            return new PrimitiveInfo(24, 24, new BoundingBox(descriptor.Size * -0.5f, descriptor.Size * 0.5f));
        }

        public void Construct(Octahedron descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var half = descriptor.Size * 0.5f;
            int index = 0;
            for (int sx = -1; sx <= 1; sx += 2)
            {
                for (int sy = -1; sy <= 1; sy += 2)
                {
                    for (int sz = -1; sz <= 1; sz += 2)
                    {
                        var x = new Vector3(sx * half.X, 0, 0);
                        var y = new Vector3(0, sy * half.Y, 0);
                        var z = new Vector3(0, 0, sz * half.Z);
                        var normal = Vector3.Normalize(Vector3.Cross(y - x, z - x));
                        // Wound so the right-hand normal points away from the centre.
                        if (Vector3.Dot(normal, x + y + z) < 0)
                        {
                            normal = -normal;
                            var swap = y; y = z; z = swap;
                        }
                        appendVertex(x, normal, new Vector2(0, 1));
                        appendVertex(y, normal, new Vector2(0.5f, 0));
                        appendVertex(z, normal, new Vector2(1, 1));
                        appendTriangle(new Int3(index, index + 1, index + 2));
                        index += 3;
                    }
                }
            }
        }
    }
}
