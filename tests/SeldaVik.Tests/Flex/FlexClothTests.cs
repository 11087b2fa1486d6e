using System;
using System.Linq;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Library.Graphics.Direct3D11.Flex;
using SeldaVik.Tests.Graphics;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Flex
{
    public class FlexClothTests
    {
        /// <summary>
        /// A patch of 2 by 2 quads is 3 by 3 particles a unit apart: stretch springs along the 12
        /// edges, bend springs over 6 pairs two apart, shear springs across the 8 diagonals, each
        /// with its rest length; pinned corners have no mass. Read back from the solver it is
        /// handed to.
        /// </summary>
        [Fact]
        public void ClothPatchGivesTheSolverItsSpringsAndPinnedCorners()
        {
            var library = new FlexLibraryNode(Direct3D11DeviceReadbackTests.CreateDevice()).Sefl();
            var host = new FlexEnvironmentHost(64, 64, 64);
            Generators.CreateSpringGridFromPatch(host, Vector3.Zero, new Vector3(2, 0, 0), new Vector3(0, 0, 2), new Vector3(2, 0, 2), 2, 2,
                0, 0.9f, 0.8f, 0.5f, Vector3.Zero, 1f, pinCorners: true, twoSided: false);

            using (var solver = new Solver(library, 16, 0))
            {
                host.Apply(solver, FlexEnvironmentInitOptions.Default);

                using (var particles = FlexHostBuffer.Create<Vector4>(library, 9))
                using (var indices = FlexHostBuffer.Create<int>(library, 52))
                using (var restLengths = FlexHostBuffer.Create<float>(library, 26))
                using (var stiffness = FlexHostBuffer.Create<float>(library, 26))
                {
                    solver.GetParticles(particles, 9);
                    Assert.Equal(new[] { 0f, 1, 0, 1, 1, 1, 0, 1, 0 }, particles.ReadData<Vector4>().Select(p => p.W));

                    solver.GetSprings(indices, restLengths, stiffness, 26);
                    var lengths = restLengths.ReadData<float>();
                    var stiffnesses = stiffness.ReadData<float>();
                    Assert.Equal(12, lengths.Where((l, i) => stiffnesses[i] == 0.9f && Math.Abs(l - 1) < 1e-5f).Count());
                    Assert.Equal(6, lengths.Where((l, i) => stiffnesses[i] == 0.8f && Math.Abs(l - 2) < 1e-5f).Count());
                    Assert.Equal(8, lengths.Where((l, i) => stiffnesses[i] == 0.5f && Math.Abs(l - Math.Sqrt(2)) < 1e-5f).Count());
                }
            }
        }

        /// <summary>
        /// Two triangles sharing edge 1-2 give six stretch constraints and one bend constraint,
        /// between the corners 0 and 3 opposite the shared edge.
        /// </summary>
        [Fact]
        public void ClothMeshGivesOneBendBetweenTheCornersOppositeASharedEdge()
        {
            var vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1) };
            var mesh = new ClothMesh(vertices, new[] { new Int3(0, 1, 2), new Int3(2, 1, 3) });

            var constraints = Enumerable.Range(0, mesh.constraints.Count).Select(i => mesh.constraints[i]).ToArray();
            Assert.Equal(6, constraints.Count(c => c.Kind == ClothConstraintKind.Stretch));
            var bend = Assert.Single(constraints, c => c.Kind == ClothConstraintKind.Bend);
            Assert.Equal(new[] { 0, 3 }, new[] { bend.Index0, bend.Index1 }.OrderBy(i => i));
        }
    }
}
