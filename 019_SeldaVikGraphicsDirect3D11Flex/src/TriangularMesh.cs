/*
 * Defines the edge and triangle records used to build triangle-mesh topology. An Edge stores its
 * two vertices in ascending order, so both directions of one edge compare equal and hash alike. It
 * also records up to two adjacent triangles plus stretch and bending constraint indices, all -1
 * until assigned. A Triangle holds three vertex indices; it can check whether an edge is one of
 * its sides and find the vertex opposite one.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public struct Edge
    {
        /// <summary>
        /// Vertex pair plus up to two adjacent triangle indices, with -1 meaning none.
        /// </summary>
        public int vertices0, vertices1, tris0, tris1;

        /// <summary>
        /// Constraint indices, -1 until assigned.
        /// </summary>
        public int stretchConstraint, bendingConstraint;

        public Edge(int a, int b)
        {
            // Sorting here makes Edge(5, 2) and Edge(2, 5) equal, since equality and hashing use
            // only the sorted pair.
            this.vertices0 = System.Math.Min(a, b);
            this.vertices1 = System.Math.Max(a, b);
            this.tris0 = -1;
            this.tris1 = -1;
            this.bendingConstraint = -1;
            this.stretchConstraint = -1;
        }

        /// <summary>
        /// Fills tris0, then tris1, and returns false when both are full or when the index is
        /// already tris0.
        /// </summary>
        public bool AddTri(int index)
        {
            if (this.tris0 == -1)
            {
                this.tris0 = index;
                return true;
            }

            if (this.tris1 == -1)
            {
                if (index == this.tris0)
                    return false;

                this.tris1 = index;
                return true;
            }

            return false;
        }

        public static bool operator==(Edge a, Edge b)
        {
            // Adjacency and constraint fields are ignored, so edges with different triangle data
            // still compare equal.
            return a.vertices0 == b.vertices0 && a.vertices1 == b.vertices1;
        }

        public static bool operator !=(Edge a, Edge b)
        {
            return a.vertices0 != b.vertices0 || a.vertices1 != b.vertices1;
        }

        public override bool Equals(object obj)
        {
            var other = (Edge)obj;
            return this.vertices0 == other.vertices0 && this.vertices1 == other.vertices1;
        }

        public override int GetHashCode()
        {
            // Hashes the sorted pair, which agrees with the equality operators.
            return new Size2(this.vertices0, this.vertices1).GetHashCode();
        }
    }

    public struct Triangle
    {
        public int v0;
        public int v1;
        public int v2;

        public Triangle(int a, int b, int c)
        {
            this.v0 = a;
            this.v1 = b;
            this.v2 = c;
        }

        public Triangle(SharpDX.Int3 t)
        {
            this.v0 = t.X;
            this.v1 = t.Y;
            this.v2 = t.Z;
        }

        public bool FindEdge(Edge edge)
        {
            // Each side is built as a sorted Edge, so the match does not depend on winding
            // direction.
            Edge e0 = new Edge(this.v0, this.v1);
            Edge e1 = new Edge(this.v1, this.v2);
			Edge e2 = new Edge(this.v2, this.v0);

			if (edge == e0 || edge == e1 || edge == e2)
                return true;

			return false;
        }

        /// <summary>
        /// Returns the corner that is neither of the edge's ends, or -1 if
        /// every corner is one of them.
        /// </summary>
        public int GetOppositeVertex(int v0, int v1)
        {
			if (this.v2 != v0 && this.v2 != v1)
				return this.v2;

			if (this.v0 != v0 && this.v0 != v1)
				return this.v0;

			if (this.v1 != v0 && this.v1 != v1)
				return this.v1;

            return -1;
		}

        public int GetOppositeVertex(Edge edge)
        {
            // Edge (7, 3) on triangle (3, 7, 9) gives 9.
            return this.GetOppositeVertex(edge.vertices0, edge.vertices1);
        }
    }
}
