/*
 * Checks the fog post-processing node in a scene-graph container. Its pins appear as container
 * parameters. When a post-processor chain applies it to a 320 by 200 half-float image with depth,
 * it produces a separate target of the same size and format.
 */
using System.Linq;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11;
using SeldaVik.Tests.Effects;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests.SceneGraph
{
    public class PostProcessNodeTests
    {
        public PostProcessNodeTests()
        {
            // xUnit builds a new instance for each test, so the data folder is set before any
            // effect is made.
            ProgramDataFolder.Use();
        }

        // The registry's fog node (flt.dx11.sg.post.fog) in a scene-graph container, applied by the post-processor chain to a rendered image with depth:
        // its properties are the node's pins and it hands on a new image of the input's size and format.
        [Fact]
        public void FogNodeFromTheRegistryProcessesTheRenderedImage()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            using (var image = new DX11RenderTarget2D(device, 320, 200, new SampleDescription(1, 0), Format.R16G16B16A16_Float, false, 1))
            using (var depth = new DX11DepthStencil(device, 320, 200, new SampleDescription(1, 0), eDepthFormat.D32_Float))
            {
                var container = new SceneGraphNodeContainer(null, device, context);
                container.Initialize(new Node(new NodeCreationArgs("Fog", 0, 0)), null, typeof(FogNode));

                // Start is only checked to exist, while End is written as a float before
                // processing.
                Assert.Contains(container.Parameters, p => p.Name == "Start");
                ((INodeParameter<float>)container.Parameters.Single(p => p.Name == "End")).Value = 20f;

                var chain = new PostProcessorSettings();
                // The chain is bound to the container first, then given the image and depth, and
                // the node is registered before Apply.
                chain.Initialize(container);
                chain.Prepare(new SceneGraphSettings(device) { RenderContext = context }, image, depth);
                chain.Register((IPostProcessingObject)container.Instance);
                chain.Apply();

                var result = chain.LastTarget;
                // The chain's result must be a different target from the input image.
                Assert.NotSame(image, result);
                Assert.Equal(320, result.Width);
                Assert.Equal(200, result.Height);
                Assert.Equal(Format.R16G16B16A16_Float, result.Format);
            }
        }
    }
}
