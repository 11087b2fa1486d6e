// Stand-in for TriangleNet.Data of the Triangle.NET library (not served here; see README.md): the
// vertices and triangles of a mesh. Called members only.
using TriangleNet.Geometry;

namespace TriangleNet.Data
{
    public class Vertex : Point
    {
        internal Vertex(double x, double y, int id) : base(x, y, id)
        {
        }
    }

    /// <summary>A triangle of the mesh: the IDs of its vertices, counterclockwise.</summary>
    public class Triangle
    {
        internal Triangle(int p0, int p1, int p2)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
        }

        public int P0 { get; private set; }

        public int P1 { get; private set; }

        public int P2 { get; private set; }
    }
}
