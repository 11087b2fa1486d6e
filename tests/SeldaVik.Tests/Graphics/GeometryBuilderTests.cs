/*
 * Runs the primitive builders for sphere, grid, cylinder, Bezier patch, disc, ico sphere and
 * rounded rectangle, and checks their vertex and face counts, some positions and the winding. Each
 * builder's Construct takes a vertex callback and a face callback, so the output goes into a quad
 * or triangle appender, or into plain lists through lambdas. Counts are checked against
 * hand-worked numbers and, where the test calls it, against GetPrimitiveInfo. The winding checks
 * form (p1 − p0) × (p2 − p0) for each triangle and require it to point along the sum of its three
 * vertex normals, so no single vertex normal decides the result.
 */
using System.Collections.Generic;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    public class GeometryBuilderTests
    {
        [Fact]
        public void SphereHasOneRowMoreAndOneColumnMoreThanItsResolutionAllOnTheRadius()
        {
            var sphere = new Sphere { Radius = 2, ResolutionX = 8, ResolutionY = 4 };
            var appender = new QuadGeometryAppender();

            new SphereQuadBuilder().Construct(sphere, appender.AppendVertex, appender.AppendFace);

            // ResolutionX 8 and ResolutionY 4 give 9 columns × 5 rows = 45 vertices and 4 bands ×
            // 9 quads = 36 faces.
            Assert.Equal(9 * 5, appender.TotalVertexCount);
            Assert.Equal(4 * 9, appender.TotalFaceCount);
            // Every vertex must lie at radius 2, to 4 decimal places.
            for (int i = 0; i < appender.TotalVertexCount; i++)
                Assert.Equal(2f, appender.Positions[i].Length(), 4);
            // The last quad of the top band wraps its seam back to column 0.
            Assert.Equal(new Int4(35, 27, 36, 44), appender.Indices[appender.TotalFaceCount - 1]);
        }

        [Fact]
        public void GridBuiltThroughTheTriangleAppenderSplitsEachCellInTwo()
        {
            var grid = new Grid { Size = new Vector2(2, 4), ResolutionX = 3, ResolutionY = 5 };
            var builder = new GridBuilder();
            var appender = new TriangleGeometryAppender();

            builder.Construct(grid, appender.AppendVertex, appender.AppendTriangle);
            var info = builder.GetPrimitiveInfo(grid);

            // A 3 × 5 vertex grid gives 15 vertices; its 2 × 4 cells, split in two, give 16
            // triangles.
            Assert.Equal(15, appender.TotalVertexCount);
            Assert.Equal(2 * 4 * 2, appender.TotalFaceCount);
            Assert.Equal(info.VerticesCount, appender.TotalVertexCount);
            // Size (2, 4) centred on the origin puts vertex 0 at (−1, −2) and vertex 14, the last,
            // at (1, 2).
            Assert.Equal(new Vector3(-1, -2, 0), appender.Positions[0]);
            Assert.Equal(new Vector3(1, 2, 0), appender.Positions[14]);
        }

        [Theory]
        [InlineData(PlaneAxis.XZ, 1f, 0f)]
        [InlineData(PlaneAxis.YZ, 0f, 1f)]
        public void GridInAnotherPlaneKeepsTheUnusedAxisAtZero(PlaneAxis axis, float maxX, float maxY)
        {
            var grid = new Grid { Size = new Vector2(2, 2), ResolutionX = 2, ResolutionY = 2, PlaneAxis = axis };
            var appender = new TriangleGeometryAppender();

            new GridBuilder().Construct(grid, appender.AppendVertex, appender.AppendTriangle);

            // Vertex 3 is the far corner of the 2 × 2 grid of size 2, at +1 on both grid axes: (1,
            // 0, 1) in XZ and (0, 1, 1) in YZ, so the grid's second axis lands on Z.
            Assert.Equal(new Vector3(maxX, maxY, 1), appender.Positions[3]);
        }

        [Fact]
        public void CylinderAlongZRunsItsLengthOnZ()
        {
            var cylinder = new Cylinder { Axis = Axis.Z, Length = 3, ResolutionX = 6, ResolutionY = 2 };
            var positions = new List<Vector3>();
            var quads = new List<Int4>();

            new CylinderQuadBuilder().Construct(cylinder, (p, n, uv) => positions.Add(p), quads.Add);

            // 6 vertices to a ring × 3 rings = 18 positions and 6 × 2 = 12 quads; unlike the
            // sphere, no extra seam column is counted.
            Assert.Equal(6 * 3, positions.Count);
            Assert.Equal(6 * 2, quads.Count);
            // Length 3 centred on the origin puts the first ring at Z = −1.5 and the last at +1.5.
            Assert.Equal(-1.5f, positions[0].Z, 5);
            Assert.Equal(1.5f, positions[positions.Count - 1].Z, 5);
        }

        [Fact]
        public void BezierPatchWithZeroOffsetsIsTheFlatUnitSquare()
        {
            var patch = new BezierPatch2d { ResolutionX = 3, ResolutionY = 3 };
            var appender = new TriangleGeometryAppender();

            new BezierPatch2dBuilder().Construct(patch, appender.AppendVertex, appender.AppendTriangle);

            // A 3 × 3 patch gives 9 vertices and 2 × 2 cells × 2 = 8 triangles; the middle vertex,
            // index 4, must sit at the origin.
            Assert.Equal(9, appender.TotalVertexCount);
            Assert.Equal(8, appender.TotalFaceCount);
            Assert.Equal(0f, appender.Positions[4].Length(), 5);
        }

        [Fact]
        public void CappedCylinderTrianglesAllFaceAlongTheirNormals()
        {
            var cylinder = new Cylinder { ResolutionX = 8, ResolutionY = 2, Caps = true };
            var appender = new TriangleGeometryAppender();

            new CylinderBuilder().Construct(cylinder, appender.AppendVertex, appender.AppendTriangle);

            // The sides give 8 × 3 = 24 vertices and 8 × 2 quads × 2 = 32 triangles; each cap adds
            // 9 vertices (8 rim plus a centre) and 8 triangles, for 42 and 48 in all.
            Assert.Equal(8 * 3 + 2 * 9, appender.TotalVertexCount);
            Assert.Equal(8 * 2 * 2 + 2 * 8, appender.TotalFaceCount);
            for (int i = 0; i < appender.TotalFaceCount; i++)
            {
                var t = appender.Indices[i];
                var p = appender.Positions;
                var faceNormal = Vector3.Cross(p[t.Y] - p[t.X], p[t.Z] - p[t.X]);
                Assert.True(Vector3.Dot(faceNormal, appender.Normals[t.X] + appender.Normals[t.Y] + appender.Normals[t.Z]) > 0, "triangle " + i);
            }
        }

        [Theory]
        [InlineData(PlaneAxis.XY)]
        [InlineData(PlaneAxis.XZ)]
        [InlineData(PlaneAxis.YZ)]
        public void DiscTrianglesAllFaceAlongTheirNormals(PlaneAxis axis)
        {
            var disc = new Disc { InnerRadius = 0.25f, Resolution = 8, PlaneAxis = axis };
            var appender = new TriangleGeometryAppender();

            new DiscBuilder().Construct(disc, appender.AppendVertex, appender.AppendTriangle);

            // 8 segments between the inner and outer rings, two triangles each, give 16.
            Assert.Equal(8 * 2, appender.TotalFaceCount);
            // The ring lies in its plane: no position leaves it along the normal.
            Assert.All(appender.Positions, p => Assert.Equal(0, Vector3.Dot(p, appender.Normals[0]), 5));
            for (int i = 0; i < appender.TotalFaceCount; i++)
            {
                var t = appender.Indices[i];
                var p = appender.Positions;
                var faceNormal = Vector3.Cross(p[t.Y] - p[t.X], p[t.Z] - p[t.X]);
                Assert.True(Vector3.Dot(faceNormal, appender.Normals[t.X] + appender.Normals[t.Y] + appender.Normals[t.Z]) > 0, "triangle " + i);
            }
        }

        [Theory]
        [InlineData(0, 12, 20)]
        [InlineData(2, 162, 320)]
        public void IcoSphereSharesEdgeMidpointsAndMatchesItsReportedCounts(int subdivisions, int vertices, int faces)
        {
            var sphere = new IcoSphere { Radius = 3, Subdivisions = subdivisions };
            var builder = new IcoSphereBuilder();
            var appender = new TriangleGeometryAppender();

            builder.Construct(sphere, appender.AppendVertex, appender.AppendTriangle);
            var info = builder.GetPrimitiveInfo(sphere);

            // Each subdivision quadruples the faces (20, 80, 320), and shared midpoints keep the
            // vertices at 10·4^n + 2, e.g. 162 for n = 2.
            Assert.Equal(vertices, appender.TotalVertexCount);
            Assert.Equal(faces, appender.TotalFaceCount);
            Assert.Equal(info.VerticesCount, appender.TotalVertexCount);
            // Three indices per triangle: 960 for 320 faces.
            Assert.Equal(info.IndicesCount, appender.TotalIndexCount);
            for (int i = 0; i < vertices; i++)
                Assert.Equal(3f, appender.Positions[i].Length(), 4);
        }

        [Theory]
        [InlineData(true, 50, 48)]
        [InlineData(false, 72, 72)]
        public void RoundRectangleZFacesAndWallAllFaceAlongTheirNormals(bool enableCenter, int vertices, int faces)
        {
            // The expected counts, 50/48 with the centre enabled and 72/72 without, must also
            // agree with IndicesCount from GetPrimitiveInfo.
            var shape = new RoundRectangleZ { CornerResolution = 2, EnableCenter = enableCenter, Depth = 0.5f };
            var builder = new RoundRectangleZBuilder();
            var appender = new TriangleGeometryAppender();

            builder.Construct(shape, appender.AppendVertex, appender.AppendTriangle);

            Assert.Equal(vertices, appender.TotalVertexCount);
            Assert.Equal(faces, appender.TotalFaceCount);
            Assert.Equal(builder.GetPrimitiveInfo(shape).IndicesCount, appender.TotalIndexCount);
            for (int i = 0; i < appender.TotalFaceCount; i++)
            {
                var t = appender.Indices[i];
                var p = appender.Positions;
                var faceNormal = Vector3.Cross(p[t.Y] - p[t.X], p[t.Z] - p[t.X]);
                // The border's triangles inside a corner have two corners on the arc centre.
                Assert.True(faceNormal.LengthSquared() < 1e-12f
                    || Vector3.Dot(faceNormal, appender.Normals[t.X] + appender.Normals[t.Y] + appender.Normals[t.Z]) > 0, "triangle " + i);
            }
        }
    }
}
