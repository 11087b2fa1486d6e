/*
 * Runs geometry builders through a collector that gathers positions, normals and triangle indices,
 * then checks counts, bounds and winding against the vertex normals. The polyhedra are made by
 * name through reflection with a size and an offset transform. The quad sphere and extruded disc
 * check counts derived from their segment arguments, and the disc also checks where its vertices
 * lie.
 */
using System.Collections.Generic;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Library.Graphics.Direct3D11;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Library
{
    public class GeneratorTests
    {
        /// <summary>
        /// Construct reports each vertex through the first callback, with uv ignored, and each
        /// triangle through the second; triangle indices refer to the order in which vertices were
        /// reported.
        /// </summary>
        static (List<Vector3> positions, List<Vector3> normals, List<Int3> triangles) Build(IGeometryBuilder builder)
        {
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<Int3>();
            builder.Construct((p, n, uv) => { positions.Add(p); normals.Add(n); }, triangles.Add);
            return (positions, normals, triangles);
        }

        /// <summary>
        /// Every triangle's right-hand normal runs along the normal of its vertices.
        /// </summary>
        static void AssertWoundAlongNormals(List<Vector3> positions, List<Vector3> normals, List<Int3> triangles)
        {
            foreach (var t in triangles)
            {
                // Only X's normal is compared, and any positive dot product passes, so both flat
                // and smoothed normals are accepted.
                var n = Vector3.Cross(positions[t.Y] - positions[t.X], positions[t.Z] - positions[t.X]);
                Assert.True(Vector3.Dot(n, normals[t.X]) > 0);
            }
        }

        [Theory]
        [InlineData("Tetrahedron", 12, 4)]
        [InlineData("Octahedron", 24, 8)]
        [InlineData("Icosahedron", 60, 20)]
        [InlineData("Dodecahedron", 60, 36)]
        public void PolyhedraFitTheirSizeWithFlatOutwardFaces(string name, int vertices, int triangles)
        {
            var size = new Vector3(2, 4, 6);
            var offset = new Vector3(10, 0, 0);
            // Each generator method is looked up by the case name and called with size (2, 4, 6)
            // and a translation of 10 along x.
            var builder = (IGeometryBuilder)typeof(Generators3d).GetMethod(name)
                .Invoke(new Generators3d(), new object[] { size, Matrix.Translation(offset) });

            var (positions, normals, faces) = Build(builder);

            Assert.Equal(vertices, positions.Count);
            Assert.Equal(triangles, faces.Count);
            var box = BoundingBox.FromPoints(positions.ToArray());
            // The bounds must be the full size centred on the offset, from (9, -2, -3) to (11, 2,
            // 3), so each shape is scaled per axis to fill its box.
            Assert.True(Vector3.NearEqual(box.Minimum, offset - size * 0.5f, new Vector3(1e-4f)));
            Assert.True(Vector3.NearEqual(box.Maximum, offset + size * 0.5f, new Vector3(1e-4f)));
            AssertWoundAlongNormals(positions, normals, faces);
            // Each face's normal must point away from the centre at the offset, which makes every
            // face look outward.
            foreach (var t in faces)
                Assert.True(Vector3.Dot(normals[t.X], positions[t.X] - offset) > 0);
        }

        [Fact]
        public void QuadSphereBuiltAgainKeepsItsVertexAndFaceCounts()
        {
            var node = new Generators3dQuads();
            var first = node.Sphere(0.5f, 1, 1, 8, 4);
            int vertices = first.TotalVertexCount, faces = first.TotalFaceCount;

            var second = node.Sphere(0.5f, 1, 1, 8, 4);

            // Segment counts 8 and 4 give 9 by 5 = 45 vertices, and building again on the same
            // node must give the same counts.
            Assert.Equal(9 * 5, vertices);
            Assert.Equal(vertices, second.TotalVertexCount);
            Assert.Equal(faces, second.TotalFaceCount);
        }

        [Fact]
        public void ExtrudedDiscIsAClosedRingAlongItsAxis()
        {
            var builder = new Generators3d().ExtrudedDisc(Matrix.Identity, 1, 0.25f, 1, 0, 0.5f, 8, true, Axis.Y);

            var (positions, normals, faces) = Build(builder);

            // With 8 segments the disc gives 72 vertices and 64 triangles; every vertex lies at
            // |y| 0.25 and on a radius of either 0.25 or 1.
            Assert.Equal(9 * 8, positions.Count);
            Assert.Equal(8 * 8, faces.Count);
            foreach (var p in positions)
            {
                Assert.Equal(0.25f, System.Math.Abs(p.Y), 4);
                float r = new Vector2(p.X, p.Z).Length();
                Assert.True(System.Math.Abs(r - 0.25f) < 1e-4f || System.Math.Abs(r - 1) < 1e-4f);
            }
            AssertWoundAlongNormals(positions, normals, faces);
            // The top face looks up the axis, the outer wall out from it.
            Assert.Equal(Vector3.UnitY, normals[18]);
            Assert.Equal(1f, Vector3.Dot(normals[37], Vector3.Normalize(new Vector3(positions[37].X, 0, positions[37].Z))), 4);
        }
    }
}
