using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Starts from the 12 corners and 20 faces of an icosahedron and splits every triangle into
    /// four through its edge midpoints, Subdivisions times. Midpoints are shared between the two
    /// faces of an edge, so n subdivisions give 10·4^n+2 vertices and 20·4^n triangles. Normals
    /// point out from the centre; the texture is wrapped around by longitude and latitude.
    /// </summary>
    public class IcoSphereBuilder : IGeometryBuilder<IcoSphere>
    {
        public PrimitiveInfo GetPrimitiveInfo(IcoSphere descriptor)
        {
            int split = 1 << (2 * descriptor.Subdivisions);
            var extent = new Vector3(descriptor.Radius);
            return new PrimitiveInfo(10 * split + 2, 60 * split, new BoundingBox(-extent, extent));
        }

        public void Construct(IcoSphere descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            float t = (1f + (float)Math.Sqrt(5)) / 2f;
            var points = new List<Vector3>
            {
                new Vector3(-1, t, 0), new Vector3(1, t, 0), new Vector3(-1, -t, 0), new Vector3(1, -t, 0),
                new Vector3(0, -1, t), new Vector3(0, 1, t), new Vector3(0, -1, -t), new Vector3(0, 1, -t),
                new Vector3(t, 0, -1), new Vector3(t, 0, 1), new Vector3(-t, 0, -1), new Vector3(-t, 0, 1),
            };
            for (int i = 0; i < points.Count; i++)
                points[i] = Vector3.Normalize(points[i]);

            var faces = new List<Int3>
            {
                new Int3(0, 11, 5), new Int3(0, 5, 1), new Int3(0, 1, 7), new Int3(0, 7, 10), new Int3(0, 10, 11),
                new Int3(1, 5, 9), new Int3(5, 11, 4), new Int3(11, 10, 2), new Int3(10, 7, 6), new Int3(7, 1, 8),
                new Int3(3, 9, 4), new Int3(3, 4, 2), new Int3(3, 2, 6), new Int3(3, 6, 8), new Int3(3, 8, 9),
                new Int3(4, 9, 5), new Int3(2, 4, 11), new Int3(6, 2, 10), new Int3(8, 6, 7), new Int3(9, 8, 1),
            };

            // Every face is turned to wind with its right-hand normal pointing out; splitting
            // keeps the winding of the face it splits.
            for (int i = 0; i < faces.Count; i++)
            {
                var f = faces[i];
                var n = Vector3.Cross(points[f.Y] - points[f.X], points[f.Z] - points[f.X]);
                if (Vector3.Dot(n, points[f.X] + points[f.Y] + points[f.Z]) < 0)
                    faces[i] = new Int3(f.X, f.Z, f.Y);
            }

            for (int s = 0; s < descriptor.Subdivisions; s++)
            {
                var midpoints = new Dictionary<long, int>();
                var split = new List<Int3>(faces.Count * 4);
                foreach (var f in faces)
                {
                    int a = Midpoint(points, midpoints, f.X, f.Y);
                    int b = Midpoint(points, midpoints, f.Y, f.Z);
                    int c = Midpoint(points, midpoints, f.Z, f.X);
                    split.Add(new Int3(f.X, a, c));
                    split.Add(new Int3(f.Y, b, a));
                    split.Add(new Int3(f.Z, c, b));
                    split.Add(new Int3(a, b, c));
                }
                faces = split;
            }

            foreach (var p in points)
            {
                var uv = new Vector2(0.5f + (float)(Math.Atan2(p.Z, p.X) / (2 * Math.PI)), 0.5f - (float)(Math.Asin(MathUtil.Clamp(p.Y, -1f, 1f)) / Math.PI));
                appendVertex(p * descriptor.Radius, p, uv);
            }
            foreach (var f in faces)
                appendTriangle(f);
        }

        static int Midpoint(List<Vector3> points, Dictionary<long, int> midpoints, int i, int j)
        {
            long key = i < j ? ((long)i << 32) | (uint)j : ((long)j << 32) | (uint)i;
            if (midpoints.TryGetValue(key, out int index))
                return index;

            index = points.Count;
            points.Add(Vector3.Normalize((points[i] + points[j]) * 0.5f));
            midpoints.Add(key, index);
            return index;
        }
    }
}
