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
            public SeldaVik.DX11.CameraSettings Camera;
            public void Update(IRenderObject parent, SceneGraphSettings settings) { Calls.Add("update"); LastParent = parent; }
            public void Render(IRenderObject parent, SceneGraphSettings settings) { Calls.Add("render"); LastParent = parent; Camera = settings.ActiveCamera; }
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

        // The registry's CameraSpace (flt.dx11.sg.cameraspace) goes to its parent as itself, so the
        // parent's render draws its objects with the camera's view dropped, then restores the camera.
        [Fact]
        public void CameraSpaceRendersItsObjectsWithoutTheView()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new SeldaVik.Core.Application.FlareApplicationContext(new SeldaVik.Core.Application.CompositeLogger(), SeldaVik.Runtime.AppMode.Embedded);
                var node = SeldaVik.Tests.SceneGraph.SceneGraphNodes.Create(device, context, flare, "flt.dx11.sg.cameraspace");
                node.SetParameter("Space", "InView");
                var pins = (SceneGraphPinFactory)node.PinFactory;
                var objectNode = new Node(new NodeCreationArgs("Object", 100, 0));
                var objectPins = new SceneGraphPinFactory();
                objectPins.SetNode(objectNode);
                var source = objectPins.CreateRenderObjectSource();
                var drawn = new RecordingObject();
                source.Value = drawn;
                new SceneGraphPatch().AddLink(this, PinOf(objectNode, source), PinOf(pins.Node, pins.CreateRenderObjectSink()));

                var camera = new SeldaVik.DX11.CameraSettings { View = SharpDX.Matrix.Translation(0, 0, 5) };
                var settings = new SceneGraphSettings(device) { RenderContext = context };
                settings.SetActiveCamera(camera);
                pins.CreateRenderObjectSource().Value.Render(null, settings);
                Assert.Equal(SharpDX.Matrix.Identity, drawn.Camera.View);
                Assert.Same(camera, settings.ActiveCamera);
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
