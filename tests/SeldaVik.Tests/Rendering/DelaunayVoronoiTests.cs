/*
 * Tests the Delaunay and Voronoi builders on one fixed point set by checking the vertices and
 * triangles they append, and checks that Cell2dGeometry uploads a TriangleNet Voronoi diagram's
 * cells as count, offset and corner id buffers. The builders take a point generator through
 * SetGenerator and emit through the appender's AppendVertex and AppendTriangle callbacks.
 * FixedPoints is a generator that returns the same points on every call and never asks for a
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Graphics.Geometry;
using SharpDX;
using SharpDX.Direct3D11;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    public class DelaunayVoronoiTests
    {
        private class FixedPoints : IPointGenerator2
        {
            private readonly List<Vector2> points;

            /// <summary>
            /// Copies the points into a list; Generate then hands out a fresh list each call, so
            /// callers cannot change the stored points.
            /// </summary>
            public FixedPoints(params Vector2[] points) { this.points = points.ToList(); }

            public List<Vector2> Generate() { return new List<Vector2>(points); }

            /// <summary>
            /// Adding or removing handlers does nothing, so a rebuild is never requested.
            /// </summary>
            public event EventHandler RebuildRequested { add { } remove { } }
        }

        /// <summary>
        /// The right triangle (0,0), (4,0), (0,4), area 8, with (1,1) inside it.
        /// </summary>
        private static readonly FixedPoints TriangleWithCentre =
            new FixedPoints(new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 4), new Vector2(1, 1));

        /// <summary>
        /// Half the 2D cross product of the edges from vertex X to Y and from X to Z: positive for
        /// a counterclockwise triangle with y up, negative for clockwise. Example: (0,0), (4,0),
        /// (0,4) gives (4·4 − 0·0)/2 = 8.
        /// </summary>
        private static float SignedArea(Vector3[] p, Int3 t)
        {
            return ((p[t.Y].X - p[t.X].X) * (p[t.Z].Y - p[t.X].Y) - (p[t.Z].X - p[t.X].X) * (p[t.Y].Y - p[t.X].Y)) / 2;
        }

        [Fact]
        public void DelaunayOfATriangleWithAPointInsideFansThreeClockwiseTrianglesFromThatPoint()
        {
            var builder = new DelaunayBuilder();
            builder.SetGenerator(TriangleWithCentre);
            var appender = new TriangleGeometryAppender();

            builder.Construct(appender.AppendVertex, appender.AppendTriangle);

            Assert.Equal(4, appender.TotalVertexCount);
            // Vertices keep the input order, so the inner point is vertex 3 at z 0, with its
            // normal facing −z.
            Assert.Equal(new Vector3(1, 1, 0), appender.Positions[3]);
            Assert.Equal(new Vector3(0, 0, -1), appender.Normals[3]);
            Assert.Equal(3, appender.TotalFaceCount);
            var triangles = appender.Indices.Take(3).ToList();
            // Every triangle uses vertex 3, so all three fan out from the inner point.
            Assert.All(triangles, t => Assert.Contains(3, new[] { t.X, t.Y, t.Z }));
            // The builder lists P2 before P1, so every triangle winds clockwise.
            Assert.All(triangles, t => Assert.True(SignedArea(appender.Positions, t) < 0));
            // The three clockwise triangles tile the outer triangle, so their areas sum to −8, to
            // four decimal places.
            Assert.Equal(-8f, triangles.Sum(t => SignedArea(appender.Positions, t)), 4);
        }

        [Fact]
        public void EachVoronoiCellIsAFanFromTheMeanOfItsCornersClosedBackToTheFirst()
        {
            var builder = new VoronoiBuilder();
            builder.SetGenerator(TriangleWithCentre);
            var appender = new TriangleGeometryAppender();

            builder.Construct(appender.AppendVertex, appender.AppendTriangle);

            // Only the first TotalFaceCount index entries are read as faces.
            var triangles = appender.Indices.Take(appender.TotalFaceCount).ToList();
            Assert.NotEmpty(triangles);
            int vertices = 0;
            // Triangles are grouped by their first index, the hub of one cell's fan.
            foreach (var cell in triangles.GroupBy(t => t.X))
            {
                int hub = cell.Key, count = cell.Count();
                Assert.Equal(vertices, hub);
                // A cell with count triangles owns count corners at the vertices right after its
                // hub.
                var corners = Enumerable.Range(hub + 1, count).Select(i => appender.Positions[i]).ToList();
                var mean = corners.Aggregate(Vector3.Zero, (a, b) => a + b) / count;
                Assert.True(Vector3.Distance(mean, appender.Positions[hub]) < 1e-4f);
                // Worked example: a hub at 0 with 4 corners owns vertices 0 to 4, its last
                // triangle is (0, 4, 1) closing the fan, and the next cell's hub is 5.
                Assert.Equal(new Int3(hub, hub + count, hub + 1), cell.Last());
                vertices += count + 1;
            }
            // Every vertex belongs to some cell, with none left over.
            Assert.Equal(vertices, appender.TotalVertexCount);
        }

        [Fact]
        public void VoronoiPointsSitInTheFourthColumnAndNeedThreePoints()
        {
            var builder = new VoronoiPointBuilder();
            builder.SetGenerator(TriangleWithCentre);

            var matrices = builder.Construct();

            Assert.NotEmpty(matrices);
            // Every matrix built from these points has M41 equal to zero.
            Assert.All(matrices, m => Assert.Equal(0f, m.M41));

            builder.SetGenerator(new FixedPoints(new Vector2(0, 0), new Vector2(1, 0)));
            // Two points give no matrices.
            Assert.Empty(builder.Construct());
        }

        /// <summary>
        /// Copies a structured buffer into a staging copy and reads it back as an array of T.
        /// </summary>
        private static T[] ReadBack<T>(RenderContext context, DX11StructuredBuffer buffer) where T : struct
        {
            using (var staging = buffer.AsStaging())
            {
                context.Context.CopyResource(buffer.Buffer, staging.Buffer);
                return staging.ReadData<T>(context);
            }
        }

        [Fact]
        public void CellGeometryUploadsEachCellsCornerIdsAfterTheRunningSumOfTheEarlierCounts()
        {
            // TriangleNet builds the Voronoi diagram from the same four points.
            var geometry = new TriangleNet.Geometry.InputGeometry();
            foreach (var p in TriangleWithCentre.Generate())
                geometry.AddPoint(p.X, p.Y);
            var mesh = new TriangleNet.Mesh();
            mesh.Triangulate(geometry);
            var voronoi = new TriangleNet.Tools.Voronoi(mesh);

            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            using (var cells = new Cell2dGeometry(device))
            {
                cells.Build(voronoi);

                var counts = ReadBack<uint>(context, cells.CellPointCountBuffer);
                var offsets = ReadBack<uint>(context, cells.CellPointOffsetBuffer);
                var corners = ReadBack<uint>(context, cells.CellDataBuffer);
                Assert.Equal(voronoi.Points.Length, cells.VertexCount);
                Assert.NotEmpty(counts);
                Assert.Equal(voronoi.Regions.Count, counts.Length);
                for (int i = 0; i < counts.Length; i++)
                {
                    // Offsets are the running sum of the earlier counts: counts 3, 4, 3 would give
                    // offsets 0, 3, 7.
                    Assert.Equal((uint)counts.Take(i).Sum(c => c), offsets[i]);
                    var ids = voronoi.Regions[i].Vertices.Select(v => (uint)v.ID);
                    // Each cell's corners are its region's vertex ids, in order, in the slice
                    // starting at its offset.
                    Assert.Equal(ids, corners.Skip((int)offsets[i]).Take((int)counts[i]));
                }
            }
        }
    }
}
