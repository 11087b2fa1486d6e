// Stand-in for TriangleNet.Geometry of the Triangle.NET library (not served here; see README.md):
// the input points of a triangulation and the points of its results. Called members only.
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
    public class Point
    {
        public Point(double x, double y, int id)
        {
            X = x;
            Y = y;
            ID = id;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        /// <summary>Its index in the list it belongs to (Mesh.Vertices, IVoronoi.Points).</summary>
        public int ID { get; private set; }
    }

    public class InputGeometry
    {
        internal readonly List<Point> Points = new List<Point>();

        public void AddPoint(double x, double y)
        {
            Points.Add(new Point(x, y, Points.Count));
        }
    }
}
