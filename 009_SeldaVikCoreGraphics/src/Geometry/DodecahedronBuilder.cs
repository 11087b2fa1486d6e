using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Twelve flat pentagons, the dual of the icosahedron: each icosahedron face gives a corner
    /// (its centre) and each icosahedron corner a pentagon (the five faces around it). The result
    /// is scaled to just fit the box of ±Size/2. Every pentagon has five vertices of its own and is
    /// split into three triangles fanned from its first vertex.
    /// </summary>
    public class DodecahedronBuilder : IGeometryBuilder<Dodecahedron>
    {
        public PrimitiveInfo GetPrimitiveInfo(Dodecahedron descriptor)
        {
            return new PrimitiveInfo(60, 108, new BoundingBox(descriptor.Size * -0.5f, descriptor.Size * 0.5f));
        }

        public void Construct(Dodecahedron descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var faces = IcosahedronBuilder.Faces;
            var corners = new Vector3[faces.Length];
            float reach = 0;
            for (int i = 0; i < faces.Length; i++)
            {
                var f = faces[i];
                corners[i] = (IcosahedronBuilder.Corners[f.X] + IcosahedronBuilder.Corners[f.Y] + IcosahedronBuilder.Corners[f.Z]) / 3f;
                reach = Math.Max(reach, Math.Max(Math.Abs(corners[i].X), Math.Max(Math.Abs(corners[i].Y), Math.Abs(corners[i].Z))));
            }
            var scale = descriptor.Size * (0.5f / reach);

            int index = 0;
            for (int v = 0; v < IcosahedronBuilder.Corners.Length; v++)
            {
                var axis = Vector3.Normalize(IcosahedronBuilder.Corners[v]);
                var around = new List<Vector3>();
                for (int i = 0; i < faces.Length; i++)
                    if (faces[i].X == v || faces[i].Y == v || faces[i].Z == v)
                        around.Add(corners[i]);

                // Sorted by angle about the corner's axis, counter-clockwise seen from outside.
                var u = Vector3.Normalize(around[0] - axis * Vector3.Dot(around[0], axis));
                var w = Vector3.Cross(axis, u);
                around.Sort((p, q) => Angle(p, u, w).CompareTo(Angle(q, u, w)));

                var points = new Vector3[5];
                for (int k = 0; k < 5; k++)
                    points[k] = around[k] * scale;
                var normal = Vector3.Normalize(Vector3.Cross(points[1] - points[0], points[2] - points[0]));
                bool flip = Vector3.Dot(normal, points[0] + points[1] + points[2]) < 0;
                if (flip)
                    normal = -normal;

                for (int k = 0; k < 5; k++)
                {
                    double a = 2 * Math.PI * k / 5;
                    appendVertex(points[k], normal, new Vector2(0.5f + 0.5f * (float)Math.Sin(a), 0.5f - 0.5f * (float)Math.Cos(a)));
                }
                // Wound so the right-hand normal points away from the centre.
                for (int k = 1; k < 4; k++)
                    appendTriangle(flip ? new Int3(index, index + k + 1, index + k) : new Int3(index, index + k, index + k + 1));
                index += 5;
            }
        }

        static double Angle(Vector3 p, Vector3 u, Vector3 w)
        {
            return Math.Atan2(Vector3.Dot(p, w), Vector3.Dot(p, u));
        }
    }
}
