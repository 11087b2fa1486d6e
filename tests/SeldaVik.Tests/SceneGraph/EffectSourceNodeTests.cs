/*
 * Makes each listed registry node on a fresh Direct3D 11 device and checks that it can be created
 * and then disposed. Each node is looked up by its system name through the shared SceneGraphNodes
 * helper, with an embedded application context and a new logger.
 */
using System;
using FeralTic.DX11;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Runtime;
using SeldaVik.Tests.Effects;
using SharpDX.Direct3D11;
using Xunit;
using static SeldaVik.Tests.SceneGraph.SceneGraphNodes;

namespace SeldaVik.Tests.SceneGraph
{
    public class EffectSourceNodeTests
    {
        // Registry nodes that compile their effect when made find its source in the
        // program's data folder (a missing one throws FileNotFoundException here).
        [Theory]
        [InlineData("flt.dx11.sg.fmat.sprites")]
        [InlineData("flt.dx11.sg.fmat.discrenderer")]
        [InlineData("flt.dx11.sg.dmat.tubelinecs")]
        [InlineData("flt.dx11.sg.dmat.spline")]
        [InlineData("flt.dx11.sg.res.fluid3d")]
        [InlineData("flt.dx11.sg.csg.marchingcubes")]
        public void RegistryNodeFindsItsEffectSourceWhenMade(string systemName)
        {
            // Runs first in each case, before the device and the node exist.
            ProgramDataFolder.Use();
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                // Create returns a container; its Instance is the node object under test.
                var node = Create(device, context, new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded), systemName).Instance;
                Assert.NotNull(node);
                ((IDisposable)node).Dispose();
            }
        }
    }
}
