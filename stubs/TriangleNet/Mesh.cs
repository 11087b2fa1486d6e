// Stand-in for TriangleNet.Mesh of the Triangle.NET library (not served here; see README.md): the
// Delaunay triangulation of a set of points, computed with the Bowyer-Watson algorithm (points
// taken in order of x, inside a large enclosing triangle that is removed at the end). A point given
// twice is kept once; the vertices are numbered in the order given, less those repeats, and the
// triangles list their vertices counterclockwise. Fewer than three distinct points, or points all on
// one line, give no triangles. Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using TriangleNet.Data;
using TriangleNet.Geometry;

namespace TriangleNet
{
    public class Mesh
    {
        List<Vertex> vertices = new List<Vertex>();
        List<Triangle> triangles = new List<Triangle>();

        public ICollection<Vertex> Vertices => vertices;

        public ICollection<Triangle> Triangles => triangles;

        public void Triangulate(InputGeometry input)
        {
            vertices = new List<Vertex>();
            var seen = new HashSet<Tuple<double, double>>();
            foreach (var point in input.Points)
                if (seen.Add(Tuple.Create(point.X, point.Y)))
                    vertices.Add(new Vertex(point.X, point.Y, vertices.Count));
            triangles = Delaunay(vertices.Select(v => v.X).ToArray(), vertices.Select(v => v.Y).ToArray());
        }

        sealed class Working
        {
            public int A, B, C;
            public double CenterX, CenterY, RadiusSquared;
        }

        static List<Triangle> Delaunay(double[] xs, double[] ys)
        {
            int n = xs.Length;
            var result = new List<Triangle>();
            if (n < 3)
                return result;

            double minX = xs.Min(), maxX = xs.Max(), minY = ys.Min(), maxY = ys.Max();
            double size = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-12);
            double middleX = (minX + maxX) / 2, middleY = (minY + maxY) / 2;
            // The enclosing triangle's corners follow the points, at indices n, n+1 and n+2.
            var x = xs.Concat(new[] { middleX - 1000 * size, middleX, middleX + 1000 * size }).ToArray();
            var y = ys.Concat(new[] { middleY - 1000 * size, middleY + 1000 * size, middleY - 1000 * size }).ToArray();
            double epsilon = size * size * 1e-12;

            Func<int, int, int, Working> make = (a, b, c) =>
            {
                double ax = x[a], ay = y[a], bx = x[b], by = y[b], cx = x[c], cy = y[c];
                double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
                var t = new Working { A = a, B = b, C = c };
                if (Math.Abs(d) < 1e-300)
                {
                    t.CenterX = (ax + bx + cx) / 3; t.CenterY = (ay + by + cy) / 3; t.RadiusSquared = double.MaxValue;
                    return t;
                }
                double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
                t.CenterX = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d;
                t.CenterY = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d;
                t.RadiusSquared = (ax - t.CenterX) * (ax - t.CenterX) + (ay - t.CenterY) * (ay - t.CenterY);
                return t;
            };

            var open = new List<Working> { make(n, n + 1, n + 2) };
            var done = new List<Working>();
            var order = Enumerable.Range(0, n).OrderBy(i => xs[i]).ThenBy(i => ys[i]).ToArray();
            var edges = new Dictionary<long, int[]>();
            foreach (var p in order)
            {
                edges.Clear();
                for (int j = open.Count - 1; j >= 0; j--)
                {
                    var t = open[j];
                    double dx = x[p] - t.CenterX, dy = y[p] - t.CenterY;
                    // Points come in order of x: a circle wholly left of this one holds no later point.
                    if (dx > 0 && dx * dx > t.RadiusSquared + epsilon)
                    {
                        done.Add(t);
                        open.RemoveAt(j);
                        continue;
                    }
                    if (dx * dx + dy * dy > t.RadiusSquared + epsilon)
                        continue;
                    foreach (var edge in new[] { new[] { t.A, t.B }, new[] { t.B, t.C }, new[] { t.C, t.A } })
                    {
                        long key = (long)Math.Min(edge[0], edge[1]) * (n + 3) + Math.Max(edge[0], edge[1]);
                        if (!edges.Remove(key))
                            edges[key] = edge;
                    }
                    open.RemoveAt(j);
                }
                foreach (var edge in edges.Values)
                    open.Add(make(edge[0], edge[1], p));
            }

            foreach (var t in done.Concat(open))
            {
                if (t.A >= n || t.B >= n || t.C >= n)
                    continue;
                double cross = (x[t.B] - x[t.A]) * (y[t.C] - y[t.A]) - (y[t.B] - y[t.A]) * (x[t.C] - x[t.A]);
                if (Math.Abs(cross) <= epsilon * 1e-6)
                    continue;
                result.Add(cross > 0 ? new Triangle(t.A, t.B, t.C) : new Triangle(t.A, t.C, t.B));
            }
            return result;
        }
    }
}
