using System;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Library.Graphics.Direct3D11.Flex;
using SeldaVik.Tests.Graphics;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Flex
{
    /// <summary>
    /// The Flex solver operator on the Flex stand-in, which keeps what it is given and
    /// simulates nothing: particles handed in by an init action are in its position buffer after
    /// the rebuild frame and after a step.
    /// </summary>
    public class FlexSolverTests
    {
        [Fact]
        public void SolverStepsWithTheParticlesItWasGiven()
        {
            var graphicsDevice = Direct3D11DeviceReadbackTests.CreateDevice();
            var flexLibrary = new FlexLibraryNode(graphicsDevice).Sefl();
            var positions = new[] { new Vector3(0, 1, 2), new Vector3(3, 4, 5), new Vector3(-1, 0.5f, 7) };
            var init = new FlexSpreadAction(graphicsDevice).This(new Spread<Vector3>(positions), new Spread<float>(new[] { 1f, 0.5f, 0f }),
                new Spread<Vector3>(new Vector3[3]), false, new Spread<int>(), new Spread<float>());

            using (var solver = new FlexSolver(graphicsDevice))
            {
                for (var frame = 0; frame < 2; frame++)
                {
                    var view = solver.This(new Spread<RenderLayerItem>(), out _, out _, out int particleCount, out _, out _, out _, out _, out _, out _, out _,
                        flexLibrary, default(FlexSettings), new[] { init }, new Action<Solver, FlexEnvironmentHost>[0], new Plane[0], new CollisionObject[0], 0.16f);

                    Assert.Equal(3, particleCount);
                    var particles = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector4>(view.ParentBuffer);
                    Assert.Equal(new[] { new Vector4(positions[0], 1f), new Vector4(positions[1], 0.5f), new Vector4(positions[2], 0f) }, particles);
                }
            }
        }
    }
}
