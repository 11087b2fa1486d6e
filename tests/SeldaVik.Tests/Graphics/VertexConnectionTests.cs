/*
 * Builds per-vertex connection tables from the index list of a quad and reads them back through a
 * triangle reader and a neighbour reader built on top of it.
 */
using System.Linq;
using SeldaVik.Core.DX11.Geometry;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    public class VertexConnectionTests
    {
        [Fact]
        public void EachVertexListsTheTrianglesUsingItAndItsNeighboursOnce()
        {
            // Two triangles sharing the edge 1-2 of a quad.
            var tables = VertexConnectionFactory.BuildVertexConnections(new[] { 0, 1, 2, 2, 1, 3 }, 4);

            var start = tables.Read(2);
            Assert.Equal(2, start.count);
            var triangles = new VertexTriangleReader(tables, tables.ConnectionTable);
            Assert.Equal(new[] { new Int3(0, 1, 2), new Int3(2, 1, 3) }, triangles.GetTriangles(2));
            Assert.Equal(new[] { new Int3(2, 1, 3) }, triangles.GetTriangles(3));

            var neighbours = new VertexConnectionReader(triangles);
            // Neighbours come back unordered, so they are sorted first; vertex 2 touches 0 and 1
            // in one triangle and 1 and 3 in the other, with 1 listed once.
            Assert.Equal(new[] { 0, 1, 3 }, neighbours.GetVertices(2).OrderBy(v => v));
            Assert.Equal(new[] { 1, 2 }, neighbours.GetVertices(3).OrderBy(v => v));
        }
    }
}
