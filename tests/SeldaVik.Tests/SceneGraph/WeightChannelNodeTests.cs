/*
 * Builds registry scene-graph nodes through SceneGraphNodes.Create and drives them the way a scene
 * graph would. The geometry is updated first, then a modifier's Modify or a material's Update and
 * Render is called with shared SceneGraphSettings. Assertions read the geometry's weight buffers
 * and compare them by reference with the views the nodes bound into their effects. Those views are
 * reached by reflection on non-public members.
 */
using System.Linq;
using System.Reflection;
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Patches.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SeldaVik.Tests.Effects;
using SharpDX.Direct3D11;
using Xunit;
using static SeldaVik.Tests.SceneGraph.SceneGraphNodes;

namespace SeldaVik.Tests.SceneGraph
{
    public class WeightChannelNodeTests
    {
        public WeightChannelNodeTests()
        {
            // xUnit constructs this class once per test, so every test starts with the program
            // data folder selected.
            ProgramDataFolder.Use();
        }

        // The registry's face-weight modifier (flt.dx11.sg.csmod.faceweight) run on a compute
        // geometry makes the face weight channels up to its channel pin and binds that channel for write.
        [Fact]
        public void FaceWeightModifierMakesItsChannelOnTheGeometryAndBindsItForWrite()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                // The geometry node comes first because the modifier and the material work on its
                // instance.
                var geometry = Create(device, context, flare, "flt.dx11.sg.csg.system");
                var faceweight = Create(device, context, flare, "flt.dx11.sg.csmod.faceweight");
                // Channel index 2 is the third channel, so the geometry should end with 3 face
                // weight buffers (indices 0, 1 and 2).
                Set(faceweight, "Channel Index", 2);
                Set(faceweight, "Enabled", true);
                var settings = new SceneGraphSettings(device) { RenderContext = context };
                var parent = (IComputeGeometryObject)geometry.Instance;
                // Updating the geometry creates its buffers before any modifier sees it, and at
                // this point it has no face weight channels.
                parent.Update(null, settings);
                Assert.Equal(0, parent.Geometry.Indices.WeightBufferCount);

                ((IComputeModifierObject)faceweight.Instance).Modify(parent, null, settings);

                Assert.Equal(3, parent.Geometry.Indices.WeightBufferCount);
                // ShaderInstance is non-public on the library modifier base class, so reflection
                // reads the effect the modifier set up.
                var shader = (EffectInstance)typeof(AbstractComputeLibraryModifierNode)
                    .GetProperty("ShaderInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(faceweight.Instance);
                // Assert.Same checks identity: the effect's RWFACEWEIGHTBUFFER slot must hold
                // exactly channel 2's unordered access view.
                Assert.Same(parent.Geometry.Indices.GetWeightBuffer(2).UnorderedView,
                    shader.GetVariableBySemantic("RWFACEWEIGHTBUFFER").AsUnorderedAccessView().GetUnorderedAccessView());
            }
        }

        // The vertex weight blend with Use Map on dispatches the map blend (Blend3WayBuffer)
        // through its fetcher, which applies pass 0 of the effect's current technique.
        [Fact]
        public void VertexWeightBlendWithUseMapDispatchesTheMapBlend()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var geometry = Create(device, context, flare, "flt.dx11.sg.csg.system");
                var blend = Create(device, context, flare, "flt.dx11.sg.csmod.blendvertexweight");
                Set(blend, "Use Map", true);
                Set(blend, "Enabled", true);
                var settings = new SceneGraphSettings(device) { RenderContext = context };
                var parent = (IComputeGeometryObject)geometry.Instance;
                parent.Update(null, settings);
                // The returned buffer is discarded; the call is made for its effect on the
                // geometry's vertex weight channels before the blend runs.
                parent.Geometry.Vertices.GetWeightBuffer(2);

                ((IComputeModifierObject)blend.Instance).Modify(parent, null, settings);

                var shader = (EffectInstance)typeof(AbstractComputeSimpleNode)
                    .GetProperty("ShaderInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(blend.Instance);
                // The technique name tells which blend was dispatched, and with Use Map on it must
                // be the map blend.
                Assert.Equal("Blend3WayBuffer", shader.CurrentTechnique.Description.Name);
            }
        }

        // The registry's WireChannel material (flt.dx11.sg.fmat.wirechannel) linked to a compute
        // geometry binds, on its draw, the geometry's positions and the vertex weight channel its
        // Alpha Channel pin names into its effect.
        [Fact]
        public void WireChannelMaterialBindsTheGeometryAndItsAlphaChannelOnItsDraw()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var geometry = Create(device, context, flare, "flt.dx11.sg.csg.system");
                var wire = Create(device, context, flare, "flt.dx11.sg.fmat.wirechannel");
                // The material's sink is connected to the geometry's IComputeGeometryObject
                // interface, so the geometry is what the material draws.
                wire.Sink.Connect(((SceneGraphPinFactory)geometry.PinFactory).BindInterface<IComputeGeometryObject>());
                Set(wire, "Alpha Channel", 1);
                var settings = new SceneGraphSettings(device) { RenderContext = context };
                var material = (IRenderObject)wire.Instance;
                // Update comes before Render, as in a frame, and the bindings are checked only
                // after the draw.
                material.Update(null, settings);
                material.Render(null, settings);

                var vertices = ((IComputeGeometryObject)geometry.Instance).Geometry.Vertices;
                // Alpha Channel 1 leads to vertex weight channels up to index 1, two in all.
                Assert.Equal(2, vertices.WeightBufferCount);
                Assert.Same(vertices.GetWeightBuffer(1).ShaderView, Variable(wire.Instance, "alphaBufferVar").GetResource());
                Assert.Same(vertices.PositionBuffer.ShaderView, Variable(wire.Instance, "positionBufferVar").GetResource());
            }
        }

        /// <summary>
        /// Reads a private effect-variable field of the WireChannelNode instance by reflection. The
        /// cast throws if the field holds another variable type.
        /// </summary>
        static EffectShaderResourceVariable Variable(object node, string field)
        {
            return (EffectShaderResourceVariable)typeof(WireChannelNode).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(node);
        }
    }
}
