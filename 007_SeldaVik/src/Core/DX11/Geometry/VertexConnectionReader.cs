/*
 * Derives a vertex's neighbours from the triangles around it, yielding each other corner once, in
 * order of first appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.DX11.Geometry
{
    public class VertexConnectionReader : IVertexConnectionReader
    {
        private readonly IVertexTriangleReader triangleReader;

        public VertexConnectionReader(IVertexTriangleReader triangleReader)
        {
            this.triangleReader = triangleReader;
        }

        public IEnumerable<int> GetVertices(int vertexID)
        {
            // Created fresh for each enumeration; Contains is a linear scan, so cost grows with
            // the square of the neighbour count.
            var visited = new List<int>();

            foreach(var tri in triangleReader.GetTriangles(vertexID))
            {
                if (tri.X != vertexID && !visited.Contains(tri.X))
                {
                    visited.Add(tri.X);
                    yield return tri.X;
                }


                if (tri.Y != vertexID && !visited.Contains(tri.Y))
                {
                    visited.Add(tri.Y);
                    yield return tri.Y;
                }


                if (tri.Z != vertexID && !visited.Contains(tri.Z))
                {
                    visited.Add(tri.Z);
                    // Example: triangles (0,1,2) and (2,1,3) around vertex 1 yield 0, 2, then 3.
                    yield return tri.Z;
                }

            }


        }
    }
}
