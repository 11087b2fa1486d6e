/*
 * Checks that a grid generator node, hosted in a scene-graph container on a Direct3D 11 device,
 * rebuilds once after its resolution pins change and then produces geometry of that size. The
 * container creates the generator and its parameters. The test sets two parameters, runs two
 * updates, and then collects vertices and triangles through the generator's callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph.Geometry.Generators;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    public class SceneGraphGeneratorTests
    {
        [Fact]
        public void AGridGeneratorRebuildsWithTheResolutionSetOnItsPins()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var context = new RenderContext(device);
                var settings = new SceneGraphSettings(device) { RenderContext = context };

                var node = new Node(new NodeCreationArgs("Grid", 0, 0));
                var container = new SceneGraphNodeContainer(null, device, context);
                container.Initialize(node, null, typeof(GridGeneratorNode));
                var generator = (GridGeneratorNode)container.Instance;

                int rebuilds = 0;
                // Counts rebuild requests across both updates that follow.
                generator.RebuildRequested += (s, e) => rebuilds++;
                ((INodeParameter<int>)container.Parameters.Single(p => p.Name == "Resolution X")).Value = 3;
                ((INodeParameter<int>)container.Parameters.Single(p => p.Name == "Resolution Y")).Value = 2;
                generator.Update(null, settings);
                // The second update comes with unchanged pins, and the test expects it to raise no
                // further rebuild, so the count stays at one.
                generator.Update(null, settings);

                var positions = new List<Vector3>();
                var triangles = new List<Int3>();
                // Only the position is kept from each vertex; the callback's other two arguments
                // are ignored.
                generator.Generate((p, n, t) => positions.Add(p), triangles.Add);

                Assert.Equal(1, rebuilds);
                Assert.Equal(6, positions.Count);
                // A 3 by 2 grid gives 3 × 2 = 6 vertices and (3 − 1) × (2 − 1) = 2 cells of two
                // triangles each, so 4 triangles.
                Assert.Equal(4, triangles.Count);
            }
        }
    }
}
