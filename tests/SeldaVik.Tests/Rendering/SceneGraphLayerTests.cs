using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    public class SceneGraphLayerTests
    {
        // A drawn object at the end of the chain; it only notes who rendered it.
        class RecordingObject : IRenderObject
        {
            public readonly List<string> Calls = new List<string>();
            public IRenderObject LastParent;
            public void Update(IRenderObject parent, SceneGraphSettings settings) { Calls.Add("update"); LastParent = parent; }
            public void Render(IRenderObject parent, SceneGraphSettings settings) { Calls.Add("render"); LastParent = parent; }
            public void AfterRender(IRenderObject parent, SceneGraphSettings settings) { Calls.Add("after"); }
        }

        static DataPin PinOf(Node node, object instance)
        {
            return node.Pins.OfType<DataPin>().Single(p => p.Instance == instance);
        }

        [Fact]
        public void ALayerRendersTheObjectsLinkedIntoItUntilTheLinkIsRemoved()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var context = new RenderContext(device);
                var settings = new SceneGraphSettings(device) { RenderContext = context };

                var layerNode = new Node(new NodeCreationArgs("LayerOutput", 0, 0));
                var layerContainer = new SceneGraphNodeContainer(null, device, context);
                layerContainer.Initialize(layerNode, null, typeof(LayerOutputNode));
                var layer = (LayerOutputNode)layerContainer.Instance;

                var objectNode = new Node(new NodeCreationArgs("Object", 100, 0));
                var objectPins = new SceneGraphPinFactory();
                objectPins.SetNode(objectNode);
                var source = objectPins.CreateRenderObjectSource();
                var drawn = new RecordingObject();
                source.Value = drawn;

                var patch = new SceneGraphPatch();
                var sink = layerNode.Pins.OfType<DataPin>().Single(p => p.Instance is RenderObjectSinkPin);
                var link = patch.AddLink(this, PinOf(objectNode, source), sink);

                layer.Update(null, settings);
                layer.Render(null, settings);
                layer.AfterRender(null, settings);
                Assert.Equal(new[] { "update", "render", "after" }, drawn.Calls);
                Assert.Same(layer, drawn.LastParent);

                patch.RemoveLink(this, link);
                drawn.Calls.Clear();
                layer.Render(null, settings);
                Assert.Empty(drawn.Calls);
            }
        }

        [Fact]
        public void ALayerSwitchedOffRendersNothingAndWithoutDoUpdateUpdatesNothing()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var context = new RenderContext(device);
                var settings = new SceneGraphSettings(device) { RenderContext = context };

                var layerNode = new Node(new NodeCreationArgs("LayerOutput", 0, 0));
                var layerContainer = new SceneGraphNodeContainer(null, device, context);
                layerContainer.Initialize(layerNode, null, typeof(LayerOutputNode));
                var layer = (LayerOutputNode)layerContainer.Instance;

                var patch = new SceneGraphPatch();
                var sink = layerNode.Pins.OfType<DataPin>().Single(p => p.Instance is RenderObjectSinkPin);
                var drawn = new List<RecordingObject>();
                // The sink takes many objects: two sources are linked into it.
                for (int i = 0; i < 2; i++)
                {
                    var objectNode = new Node(new NodeCreationArgs("Object" + i, 100, 50 * i));
                    var objectPins = new SceneGraphPinFactory();
                    objectPins.SetNode(objectNode);
                    var source = objectPins.CreateRenderObjectSource();
                    var recorder = new RecordingObject();
                    source.Value = recorder;
                    drawn.Add(recorder);
                    patch.AddLink(this, PinOf(objectNode, source), sink);
                }

                ((INodeParameter<bool>)layerContainer.Parameters.Single(p => p.Name == "Do Update")).Value = false;
                ((INodeParameter<bool>)layerContainer.Parameters.Single(p => p.Name == "Enabled")).Value = false;
                layer.Update(null, settings);
                layer.Render(null, settings);
                Assert.All(drawn, d => Assert.Empty(d.Calls));

                ((INodeParameter<bool>)layerContainer.Parameters.Single(p => p.Name == "Enabled")).Value = true;
                layer.Render(null, settings);
                Assert.All(drawn, d => Assert.Equal(new[] { "render" }, d.Calls));
            }
        }
    }
}
