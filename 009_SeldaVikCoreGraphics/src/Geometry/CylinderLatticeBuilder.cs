/*
 * Builds the mesh one cylinder at a time, emitting its vertices and then triangles that refer to
 * them by a running absolute index, so the triangles of cylinder k start after every vertex of the
 * earlier cylinders. Two wrappers in Construct apply the axis turn to each vertex and the mirrored
 * winding to each triangle. AppendCap advances the same index by reference. GetPrimitiveInfo gives
 * the same counts and a bounding box without building anything.
 */
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Each cylinder is built along Y at x = Start + k * RepeatStep: a wall of Resolution+1 vertex
    /// pairs (the seam repeated, u around, v along), and with Caps a fan at each end about a
    /// centre vertex. The lattice is then turned as CylinderQuadBuilder does: Z swaps Y and Z, X
    /// swaps X and Y. Triangles are wound so that their right-hand normal points outwards.
    /// </summary>
    public class CylinderLatticeBuilder : IGeometryBuilder<CylinderLattice>
    {
        public PrimitiveInfo GetPrimitiveInfo(CylinderLattice descriptor)
        {
            int res = descriptor.Resolution;
            // Per cylinder, the wall has res+1 vertex pairs, and each cap adds a centre and res+1
            // rim vertices. With res = 16 and caps on, that is 34 + 36 = 70 vertices and 96 + 96 =
            // 192 indices.
            int vertices = 2 * (res + 1) + (descriptor.Caps ? 2 * (res + 2) : 0);
            int indices = 6 * res + (descriptor.Caps ? 6 * res : 0);
            float y0 = Bottom(descriptor);
            // Taking the Min and Max of Start and the last centre keeps the box right when
            // RepeatStep is negative.
            float last = descriptor.Start + (descriptor.Count - 1) * descriptor.RepeatStep;
            var a = Turn(new Vector3(Math.Min(descriptor.Start, last) - descriptor.Radius, y0, -descriptor.Radius), descriptor.Axis);
            var b = Turn(new Vector3(Math.Max(descriptor.Start, last) + descriptor.Radius, y0 + descriptor.Length, descriptor.Radius), descriptor.Axis);
            return new PrimitiveInfo(vertices * descriptor.Count, indices * descriptor.Count, new BoundingBox(Vector3.Min(a, b), Vector3.Max(a, b)));
        }

        public void Construct(CylinderLattice descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            int res = descriptor.Resolution;
            float r = descriptor.Radius;
            float y0 = Bottom(descriptor);
            float y1 = y0 + descriptor.Length;
            Axis axis = descriptor.Axis;
            // Swapping two coordinates mirrors the shape, which turns the winding round.
            bool mirrored = axis != Axis.Y;
            // Counts the vertices emitted so far across all cylinders, so each triangle index is
            // absolute.
            int index = 0;

            Action<Vector3, Vector3, Vector2> append = (p, n, uv) => appendVertex(Turn(p, axis), Turn(n, axis), uv);
            Action<int, int, int> triangle = (a, b, c) => appendTriangle(mirrored ? new Int3(a, c, b) : new Int3(a, b, c));

            for (int k = 0; k < descriptor.Count; k++)
            {
                float x = descriptor.Start + k * descriptor.RepeatStep;

                for (int i = 0; i <= res; i++)
                {
                    // i runs to res inclusive, so the seam vertex at u = 1 repeats the one at u =
                    // 0 with its own texture coordinate. For example, res = 4 gives angles of 0,
                    // 90, 180, 270 and 360 degrees.
                    float u = (float)i / res;
                    double angle = 2 * Math.PI * u;
                    var normal = new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle));
                    append(new Vector3(x + normal.X * r, y0, normal.Z * r), normal, new Vector2(u, 1));
                    append(new Vector3(x + normal.X * r, y1, normal.Z * r), normal, new Vector2(u, 0));
                }
                for (int i = 0; i < res; i++)
                {
                    // Vertex a is on the bottom, a+1 on the top, and a+2 and a+3 are the next
                    // pair, so the two triangles cover the quad between them.
                    int a = index + i * 2;
                    triangle(a, a + 1, a + 2);
                    triangle(a + 2, a + 1, a + 3);
                }
                index += 2 * (res + 1);

                if (descriptor.Caps)
                {
                    AppendCap(x, y0, -1, res, r, ref index, append, triangle);
                    AppendCap(x, y1, 1, res, r, ref index, append, triangle);
                }
            }
        }

        static void AppendCap(float x, float y, int sign, int res, float r, ref int index,
            Action<Vector3, Vector3, Vector2> append, Action<int, int, int> triangle)
        {
            // The rim is emitted again for each cap because the cap vertices need a normal of ±Y,
            // not the radial one. With the repeated seam point and the centre, each cap emits
            // res+2 vertices.
            var normal = new Vector3(0, sign, 0);
            append(new Vector3(x, y, 0), normal, new Vector2(0.5f, 0.5f));
            for (int i = 0; i <= res; i++)
            {
                double angle = 2 * Math.PI * i / res;
                float c = (float)Math.Cos(angle);
                float s = (float)Math.Sin(angle);
                append(new Vector3(x + c * r, y, s * r), normal, new Vector2(0.5f + c * 0.5f, 0.5f - s * 0.5f));
            }
            for (int i = 0; i < res; i++)
            {
                int a = index + 1 + i;
                if (sign > 0)
                    triangle(index, a + 1, a);
                else
                    triangle(index, a, a + 1);
            }
            index += res + 2;
        }

        static float Bottom(CylinderLattice descriptor)
        {
            // With Center set, the cylinder spans -Length/2 to Length/2 before Offset shifts it.
            // For example, Length 1 and Offset 0.25 give y0 = -0.25 and y1 = 0.75.
            return (descriptor.Center ? -descriptor.Length * 0.5f : 0f) + descriptor.Offset;
        }

        static Vector3 Turn(Vector3 v, Axis axis)
        {
            switch (axis)
            {
                case Axis.Z: return new Vector3(v.X, v.Z, v.Y);
                case Axis.X: return new Vector3(v.Y, v.X, v.Z);
                default: return v;
            }
        }
    }
}
