/*
 * Checks a light engine post-processing node against a point light node, using small render
 * targets as the deferred inputs. The engine starts disabled and becomes enabled once the light's
 * sub-object source is connected to its sink. It is then prepared and applied through a
 * post-processor chain, and the chain's last target is inspected.
 */
using System.Linq;
using EvveTo.Nodes.Deffered;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Tests.Effects;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests.SceneGraph
{
    public class LightEngineNodeTests
    {
        // The registry's light engine (flt.dx11.sg.post.lightproc) with a point light node
        // (flt.dx11.sg.res.pointlight) connected lights the deferred image in the post-processor chain;
        // with no light connected it stays out of the chain.
        [Fact]
        public void LightEngineLightsTheImageOnlyWithALightConnected()
        {
            ProgramDataFolder.Use();
            // Albedo, normals and depth share one 64 by 32 size and one sample count, so the chain
            // receives matching inputs.
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            using (var albedo = new DX11RenderTarget2D(device, 64, 32, new SampleDescription(1, 0), Format.R16G16B16A16_Float, false, 1))
            using (var normals = new DX11RenderTarget2D(device, 64, 32, new SampleDescription(1, 0), Format.R16G16B16A16_Float, false, 1))
            using (var depth = new DX11DepthStencil(device, 64, 32, new SampleDescription(1, 0), eDepthFormat.D32_Float))
            {
                var engine = new SceneGraphNodeContainer(null, device, context);
                engine.Initialize(new Node(new NodeCreationArgs("LightEngine", 0, 0)), null, typeof(LightEngineNode));
                var node = (IPostProcessingObject)engine.Instance;
                // With nothing connected, the engine reports itself as disabled.
                Assert.False(node.Enabled);

                var lightNode = new Node(new NodeCreationArgs("PointLight", 0, 0));
                // The light's container is not kept; initializing it creates the pins on the light
                // node that are searched next.
                new SceneGraphNodeContainer(null, device, context).Initialize(lightNode, null, typeof(PointLightNode));
                // Exactly one pin on the light node holds a sub-object source, otherwise Single
                // throws.
                engine.Sink.Connect(lightNode.PinList.Select(p => p.RawInstance).OfType<ISubObjectSourcePin>().Single());
                Assert.True(node.Enabled);

                var chain = new PostProcessorSettings();
                chain.Initialize(engine);
                // Albedo goes in as the image to process, followed by depth and then normals.
                chain.Prepare(new SceneGraphSettings(device) { RenderContext = context }, albedo, depth, normals);
                chain.Register(node);
                chain.Apply();

                // The result is a new target with the albedo's width and half-float format.
                Assert.NotSame(albedo, chain.LastTarget);
                Assert.Equal(64, chain.LastTarget.Width);
                Assert.Equal(Format.R16G16B16A16_Float, chain.LastTarget.Format);
            }
        }
    }
}
