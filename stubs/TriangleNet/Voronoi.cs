// Stand-in for TriangleNet.Tools of the Triangle.NET library (not served here; see README.md): the
// Voronoi diagram as the dual of a mesh's Delaunay triangulation. Voronoi: its points are the
// circumcentres of the triangles (point i of triangle i) and its regions the closed cells, those of
// the vertices inside the convex hull, each listing the circumcentres of the vertex's triangles
// counterclockwise; the cells of hull vertices are open and not listed. BoundedVoronoi: the cells
// cut to the convex hull of the points (each vertex's hull cut by the bisectors to its Delaunay
// neighbours), the hull vertices' cells included when includeBoundary is set; its points are the
// cells' corners, each shared corner listed once. Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using TriangleNet.Data;
using TriangleNet.Geometry;

namespace TriangleNet.Tools
{
    public interface IVoronoi
    {
        Point[] Points { get; }

        List<VoronoiRegion> Regions { get; }
    }

    public class VoronoiRegion
    {
        internal VoronoiRegion(List<Point> vertices)
        {
            Vertices = vertices;
        }

        /// <summary>The corners of the cell, counterclockwise; their IDs are their indices in IVoronoi.Points.</summary>
        public ICollection<Point> Vertices { get; private set; }
    }

    public class Voronoi : IVoronoi
    {
        public Voronoi(Mesh mesh)
        {
            var vertices = mesh.Vertices.ToList();
            var triangles = mesh.Triangles.ToList();
            Points = triangles.Select((t, i) => Circumcenter(vertices[t.P0], vertices[t.P1], vertices[t.P2], i)).ToArray();
            Regions = new List<VoronoiRegion>();
            var around = MeshTopology.TrianglesAround(vertices.Count, triangles);
            foreach (var vertex in vertices)
            {
                var fan = MeshTopology.Fan(vertex.ID, around[vertex.ID], triangles);
                if (fan != null)
                    Regions.Add(new VoronoiRegion(fan.Select(i => Points[i]).ToList()));
            }
        }

        public Point[] Points { get; private set; }

        public List<VoronoiRegion> Regions { get; private set; }

        static Point Circumcenter(Point a, Point b, Point c, int id)
        {
            double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
            return new Point((a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d, (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d, id);
        }
    }

    public class BoundedVoronoi : IVoronoi
    {
        public BoundedVoronoi(Mesh mesh, bool includeBoundary)
        {
            var vertices = mesh.Vertices.ToList();
            var triangles = mesh.Triangles.ToList();
            var points = new List<Point>();
            var corners = new Dictionary<Tuple<long, long>, Point>();
            Regions = new List<VoronoiRegion>();
            if (triangles.Count > 0)
            {
                var around = MeshTopology.TrianglesAround(vertices.Count, triangles);
                var hull = MeshTopology.Hull(triangles).Select(i => vertices[i]).Select(v => Tuple.Create(v.X, v.Y)).ToList();
                double size = Math.Max(vertices.Max(v => v.X) - vertices.Min(v => v.X), vertices.Max(v => v.Y) - vertices.Min(v => v.Y));
                double step = Math.Max(size, 1e-300) * 1e-9;
                foreach (var vertex in vertices)
                {
                    if (around[vertex.ID].Count == 0)
                        continue;
                    if (!includeBoundary && MeshTopology.Fan(vertex.ID, around[vertex.ID], triangles) == null)
                        continue;
                    var cell = hull;
                    foreach (var neighbour in MeshTopology.Neighbours(vertex.ID, around[vertex.ID], triangles))
                        cell = Clip(cell, vertex, vertices[neighbour]);
                    var region = new List<Point>();
                    foreach (var corner in cell)
                    {
                        var key = Tuple.Create((long)Math.Round(corner.Item1 / step), (long)Math.Round(corner.Item2 / step));
                        if (!corners.TryGetValue(key, out var point))
                        {
                            point = new Point(corner.Item1, corner.Item2, points.Count);
                            corners[key] = point;
                            points.Add(point);
                        }
                        if (region.Count == 0 || region[region.Count - 1] != point)
                            region.Add(point);
                    }
                    if (region.Count > 1 && region[0] == region[region.Count - 1])
                        region.RemoveAt(region.Count - 1);
                    if (region.Count >= 3)
                        Regions.Add(new VoronoiRegion(region));
                }
            }
            Points = points.ToArray();
        }

        public Point[] Points { get; private set; }

        public List<VoronoiRegion> Regions { get; private set; }

        /// <summary>The part of a convex polygon nearer to the vertex than to its neighbour (Sutherland-Hodgman).</summary>
        static List<Tuple<double, double>> Clip(List<Tuple<double, double>> polygon, Vertex vertex, Vertex neighbour)
        {
            double nx = neighbour.X - vertex.X, ny = neighbour.Y - vertex.Y;
            double mx = (neighbour.X + vertex.X) / 2, my = (neighbour.Y + vertex.Y) / 2;
            Func<Tuple<double, double>, double> side = p => (p.Item1 - mx) * nx + (p.Item2 - my) * ny;
            var result = new List<Tuple<double, double>>();
            for (int i = 0; i < polygon.Count; i++)
            {
                var current = polygon[i];
                var next = polygon[(i + 1) % polygon.Count];
                double sc = side(current), sn = side(next);
                if (sc <= 0)
                    result.Add(current);
                if ((sc < 0 && sn > 0) || (sc > 0 && sn < 0))
                {
                    double t = sc / (sc - sn);
                    result.Add(Tuple.Create(current.Item1 + t * (next.Item1 - current.Item1), current.Item2 + t * (next.Item2 - current.Item2)));
                }
            }
            return result;
        }
    }

    /// <summary>Stand-in plumbing: how the triangles of a mesh meet at its vertices.</summary>
    internal static class MeshTopology
    {
        public static List<int>[] TrianglesAround(int vertexCount, List<Triangle> triangles)
        {
            var around = Enumerable.Range(0, vertexCount).Select(_ => new List<int>()).ToArray();
            for (int i = 0; i < triangles.Count; i++)
            {
                around[triangles[i].P0].Add(i);
                around[triangles[i].P1].Add(i);
                around[triangles[i].P2].Add(i);
            }
            return around;
        }

        /// <summary>The vertices that follow and precede the vertex in a counterclockwise triangle.</summary>
        static void Corners(Triangle t, int vertex, out int next, out int previous)
        {
            if (t.P0 == vertex) { next = t.P1; previous = t.P2; }
            else if (t.P1 == vertex) { next = t.P2; previous = t.P0; }
            else { next = t.P0; previous = t.P1; }
        }

        /// <summary>The vertex's triangles in counterclockwise order when they close around it; null on the hull.</summary>
        public static List<int> Fan(int vertex, List<int> around, List<Triangle> triangles)
        {
            if (around.Count < 3)
                return null;
            var byNext = new Dictionary<int, int>();
            foreach (var i in around)
            {
                Corners(triangles[i], vertex, out var next, out _);
                if (byNext.ContainsKey(next))
                    return null;
                byNext[next] = i;
            }
            var fan = new List<int>();
            var current = around[0];
            do
            {
                fan.Add(current);
                Corners(triangles[current], vertex, out _, out var previous);
                if (!byNext.TryGetValue(previous, out current))
                    return null;
            } while (current != around[0] && fan.Count <= around.Count);
            return fan.Count == around.Count ? fan : null;
        }

        public static IEnumerable<int> Neighbours(int vertex, List<int> around, List<Triangle> triangles)
        {
            var result = new HashSet<int>();
            foreach (var i in around)
            {
                Corners(triangles[i], vertex, out var next, out var previous);
                result.Add(next);
                result.Add(previous);
            }
            return result;
        }

        /// <summary>The hull's vertices counterclockwise: the edges that only one triangle has, chained.</summary>
        public static List<int> Hull(List<Triangle> triangles)
        {
            var edges = new Dictionary<Tuple<int, int>, int>();
            foreach (var t in triangles)
                foreach (var edge in new[] { Tuple.Create(t.P0, t.P1), Tuple.Create(t.P1, t.P2), Tuple.Create(t.P2, t.P0) })
                    edges[edge] = 0;
            var following = new Dictionary<int, int>();
            foreach (var edge in edges.Keys)
                if (!edges.ContainsKey(Tuple.Create(edge.Item2, edge.Item1)))
                    following[edge.Item1] = edge.Item2;
            var hull = new List<int>();
            if (following.Count == 0)
                return hull;
            var start = following.Keys.First();
            var current = start;
            do
            {
                hull.Add(current);
                current = following[current];
            } while (current != start && hull.Count <= following.Count);
            return hull;
        }
    }
}
