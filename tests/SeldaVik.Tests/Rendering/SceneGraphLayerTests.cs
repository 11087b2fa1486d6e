/*
 * Drives layer output nodes and the camera-space node through their scene-graph pins, and checks
 * which linked render objects are updated, rendered and finished, and with what parent and camera.
 * Each test builds the node in a container and gives a separate source node a RecordingObject. It
 * links that source to the node's render object sink through a SceneGraphPatch, calls Update,
 * Render and AfterRender by hand, and reads back the recorded call names. Removing a link, or
 * changing parameters between calls, shows how the sink's links and the layer's switches decide
 * which objects are reached.
 */
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Runtime.Graph;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    public class SceneGraphLayerTests
    {
        // A drawn object at the end of the chain; it only notes who rendered it.
        class RecordingObject : IRenderObject
        {
            /// <summary>
            /// Call names in the order received; the tests compare whole sequences, so it is
            /// cleared between phases.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Parent from the latest Update or Render, so a test can check that a layer passes
            /// itself down.
            /// </summary>
            public IRenderObject LastParent;
            /// <summary>
            /// Active camera on the settings at the last Render; the camera-space test reads its
            /// view.
            /// </summary>
            public SeldaVik.DX11.CameraSettings Camera;
            public void Update(IRenderObject parent, SceneGraphSettings settings) { Calls.Add("update"); LastParent = parent; }
            public void Render(IRenderObject parent, SceneGraphSettings settings) { Calls.Add("render"); LastParent = parent; Camera = settings.ActiveCamera; }
            public void AfterRender(IRenderObject parent, SceneGraphSettings settings) { Calls.Add("after"); }
        }

        /// <summary>
        /// Finds the node's data pin that wraps the given pin instance; Single throws if no pin, or
        /// more than one, wraps it.
        /// </summary>
        static DataPin PinOf(Node node, object instance)
        {
            return node.Pins.OfType<DataPin>().Single(p => p.Instance == instance);
        }

        // A recording object on its own node's render object source, linked into sink.
        ILink LinkObject(SceneGraphPatch patch, DataPin sink, RecordingObject drawn, int index = 0)
        {
            // The index changes the node's name and position, so several sources can sit side by
            // side and feed one sink.
            var objectNode = new Node(new NodeCreationArgs("Object" + index, 100, 50 * index));
            // The factory is bound to the new node, so the source it creates is one of that node's
            // pins, which PinOf can then find.
            var objectPins = new SceneGraphPinFactory();
            objectPins.SetNode(objectNode);
            var source = objectPins.CreateRenderObjectSource();
            source.Value = drawn;
            // The link is returned so that a test can remove it later.
            return patch.AddLink(this, PinOf(objectNode, source), sink);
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

                var drawn = new RecordingObject();
                var patch = new SceneGraphPatch();
                // The layer's sink is found by the type of its pin instance, not by name.
                var sink = layerNode.Pins.OfType<DataPin>().Single(p => p.Instance is RenderObjectSinkPin);
                var link = LinkObject(patch, sink, drawn);

                // One full frame: the recorder must see update, render and after in that order.
                layer.Update(null, settings);
                layer.Render(null, settings);
                layer.AfterRender(null, settings);
                Assert.Equal(new[] { "update", "render", "after" }, drawn.Calls);
                // The layer passes itself as the parent to what it draws.
                Assert.Same(layer, drawn.LastParent);

                patch.RemoveLink(this, link);
                // The calls are cleared so that only the render after removal counts; with the
                // link gone, the sink leads to no object.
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
                // The registry lookup is given an embedded application context with a fresh
                // logger.
                var flare = new SeldaVik.Core.Application.FlareApplicationContext(new SeldaVik.Core.Application.CompositeLogger(), SeldaVik.Runtime.AppMode.Embedded);
                var node = SeldaVik.Tests.SceneGraph.SceneGraphNodes.Create(device, context, flare, "flt.dx11.sg.cameraspace");
                node.SetParameter("Space", "InView");
                var pins = (SceneGraphPinFactory)node.PinFactory;
                var drawn = new RecordingObject();
                // The sink comes from the node's own pin factory, and the patch is not kept
                // because this test never removes the link.
                LinkObject(new SceneGraphPatch(), PinOf(pins.Node, pins.CreateRenderObjectSink()), drawn);

                // The view is translated 5 units along Z, so an identity view at draw time shows
                // the view was dropped rather than passed on.
                var camera = new SeldaVik.DX11.CameraSettings { View = SharpDX.Matrix.Translation(0, 0, 5) };
                var settings = new SceneGraphSettings(device) { RenderContext = context };
                settings.SetActiveCamera(camera);
                // A source pin from the same factory holds the node's render object as its Value;
                // rendering it with no parent acts as the parent's draw.
                pins.CreateRenderObjectSource().Value.Render(null, settings);
                Assert.Equal(SharpDX.Matrix.Identity, drawn.Camera.View);
                // After the render the settings hold the very same camera object again.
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
                // Both recorders are kept so that the checks can cover each object linked into the
                // sink.
                var drawn = new List<RecordingObject>();
                // The sink takes many objects: two sources are linked into it.
                for (int i = 0; i < 2; i++)
                {
                    var recorder = new RecordingObject();
                    drawn.Add(recorder);
                    LinkObject(patch, sink, recorder, i);
                }

                ((INodeParameter<bool>)layerContainer.Parameters.Single(p => p.Name == "Do Update")).Value = false;
                ((INodeParameter<bool>)layerContainer.Parameters.Single(p => p.Name == "Enabled")).Value = false;
                layer.Update(null, settings);
                layer.Render(null, settings);
                Assert.All(drawn, d => Assert.Empty(d.Calls));

                ((INodeParameter<bool>)layerContainer.Parameters.Single(p => p.Name == "Enabled")).Value = true;
                layer.Render(null, settings);
                // With only Enabled back on, a Render reaches both objects, and the earlier Update
                // left no entry because Do Update stayed false.
                Assert.All(drawn, d => Assert.Equal(new[] { "render" }, d.Calls));
            }
        }
    }
}
