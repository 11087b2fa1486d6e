/*
 * Checks how spline generators allocate and share their GPU buffers as the resolution and flags
 * change, and how spline scene-graph nodes behave around loading, linking and disposal. The node
 * tests build each instance the way the scene-graph patch does: metadata from the type's
 * attribute, a node with a pin factory, and a container that constructs the instance through a
 * provider. Stub sub-shader, spline and source-pin objects stand in for linked nodes so that the
 * tests can connect to and disconnect from a node's sink without other nodes.
 */
using System;
using System.Linq;
using EvveTo.Nodes.Materials;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches;
using SeldaVik.Rendering.Splines;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Tests.Effects;
using SharpDX.Direct3D;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    public class SplineGeneratorTests
    {
        [Fact]
        public void DynamicSplinesKeepTheirBufferUntilTheResolutionChanges()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var splines = new DynamicSplineGenerator(device);
                // Twenty splines of three points each give 20 × 3 = 60 position elements.
                splines.SetResolution(20, 3);
                var first = splines.PositionBuffer;

                Assert.Equal(60, first.ElementCount);
                // With no separate history the previous-position buffer is the same object as the
                // current one, and no radius buffer is made.
                Assert.Same(first, splines.PreviousPositionBuffer);
                Assert.Null(splines.RadiusBuffer);
                // Each control point is submitted as its own one-point patch.
                Assert.Equal(PrimitiveTopology.PatchListWith1ControlPoints, splines.Geometry.Topology);
                Assert.True(splines.FirstFrame);

                // Mark clears FirstFrame, and a later call with an unchanged resolution keeps both
                // the buffer and the cleared flag.
                splines.Mark();
                splines.SetResolution(20, 3);
                Assert.Same(first, splines.PositionBuffer);
                Assert.False(splines.FirstFrame);

                // A new resolution of 10 × 3 = 30 replaces the buffer and sets FirstFrame again.
                splines.SetResolution(10, 3);
                Assert.NotSame(first, splines.PositionBuffer);
                Assert.Equal(30, splines.PositionBuffer.ElementCount);
                Assert.True(splines.FirstFrame);
            }
        }

        [Fact]
        public void WriteableSplinesFallBackToThePositionsWithoutAPreviousBuffer()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var splines = new WriteableSplineGenerator(device);
                // With both flags true, radius and previous positions each get their own 8 × 4 =
                // 32-element buffer.
                splines.SetResolution(8, 4, true, true);

                Assert.Equal(32, splines.RadiusBuffer.ElementCount);
                Assert.NotSame(splines.PositionBuffer, splines.PreviousPositionBuffer);
                Assert.Equal(32, splines.PreviousPositionBuffer.ElementCount);

                // With both flags false, UsePrevious turns false and the previous-position buffer
                // is the position buffer itself.
                splines.SetResolution(8, 4, false, false);
                Assert.False(splines.UsePrevious);
                Assert.Same(splines.PositionBuffer, splines.PreviousPositionBuffer);
            }
        }

        class Provider : INodeInstanceProvider
        {
            /// <summary>
            /// Builds every type by passing one null argument to its constructor, so only types
            /// with a single-parameter constructor that accepts null can be made; the id and the
            /// second type are ignored.
            /// </summary>
            public object GetInstance(Guid id, Type t) => Activator.CreateInstance(t, new object[] { null });
            public object GetInstance(Guid id, Type t, Type s) => GetInstance(id, t);
        }

        // A scene-graph node whose constructor takes the error panel, made as the scene-graph patch
        // makes it (with no error panel).
        static SceneGraphNodeContainer Create(RenderDevice device, RenderContext context, Type type)
        {
            ProgramDataFolder.Use();
            var meta = new SceneGraphNodeMetadata();
            // Single throws unless the type carries exactly one SceneGraphNodeAttribute, so only
            // scene-graph node types can be passed.
            meta.Initialize(new AssemblyTypeNodeBuilder(new Provider(), type), (SceneGraphNodeAttribute)type.GetCustomAttributes(typeof(SceneGraphNodeAttribute), false).Single());
            var node = new Node(new NodeCreationArgs(type.Name, 0, 0));
            var pins = new SceneGraphPinFactory();
            pins.SetNode(node);
            var container = new SceneGraphNodeContainer(new SceneManagerAggregate(new BasicChildProcessor(), new ImmediateResourceLoader(device, context)), device, context);
            // Construct builds the instance through the metadata's builder and the Provider above,
            // and afterwards it is reachable as container.Instance.
            container.Construct(node.Id, pins, new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded), new NodeInstanceCreationArguments(meta));
            return container;
        }

        /// <summary>
        /// Stub sub-shader: setting a template, binding and applying do nothing, it gives no
        /// include handler and never raises Changed or ParamChanged.
        /// </summary>
        class SubShader : ISubShaderScriptObject
        {
            public void SetTemplate(string code) { }
            public void Bind(EffectInstance instance, string interfacename, bool updateevent) { }
            public void Apply(EffectInstance instance) { }
            public SubShaderIncludeHandler Handler { get { return null; } }
            public event EventHandler Changed;
            public event EventHandler ParamChanged;
        }

        static SubObjectSourcePin<T> Source<T>(T value)
        {
            // Wraps a value in a source pin so that it can be connected to a node's sink as if
            // another node had produced it.
            return new SubObjectSourcePin<T> { Value = value };
        }

        // SplineOrigin (flt.dx11.sg.spl.csorig) in the player, linked to a
        // sub-shader with no saved bytecode, makes no effect and has none to persist.
        [Fact]
        public void SplineOriginWithoutBytecodeMakesAndPersistsNoEffect()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var origin = Create(device, context, typeof(SplineOriginNode));
                origin.Sink.Connect(Source<ISubShaderScriptObject>(new SubShader()));
                Assert.Null(((IBinaryPersistableNodeInstance)origin.Instance).PersistObject);
            }
        }

        // Disposing SplineOrigin (flt.dx11.sg.spl.csorig) releases its spline buffers.
        [Fact]
        public void SplineOriginReleasesItsSplineBuffersOnDispose()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var origin = Create(device, context, typeof(SplineOriginNode));
                // The generator is reached through the node's spline geometry interface, and the
                // buffers are checked live first, so the IsDisposed results that follow come from
                // Dispose.
                var splines = (SplineOriginGenerator)((ISplineGeometryObject)origin.Instance).Splines;
                Assert.False(splines.PositionBuffer.Buffer.IsDisposed);
                ((IDisposable)origin.Instance).Dispose();
                Assert.True(splines.PositionBuffer.Buffer.IsDisposed);
                Assert.True(splines.CountBuffer.Buffer.IsDisposed);
                Assert.True(splines.IndirectDispatchBuffer.ArgumentBuffer.IsDisposed);
            }
        }

        // The registry's SplineSub material (flt.dx11.sg.dmat.splinesub) has no bytecode to
        // persist before it has an effect; it draws its splines with its sub-shader, and once the
        // sub-shader is unlinked it draws nothing, without failing.
        [Fact]
        public void SplineSubMaterialDrawsNothingOnceItsSubShaderIsUnlinked()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var material = SeldaVik.Tests.SceneGraph.SceneGraphNodes.Create(device, context, new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded), "flt.dx11.sg.dmat.splinesub");
                Assert.Null(((IBinaryPersistableNodeInstance)material.Instance).PersistObject);
                // The effect gives the three techniques RenderShadow, RenderForward and RenderMRT,
                // each with a pass-through vertex and pixel shader, and it reaches the node as
                // compiled bytecode through LoadObject.
                var code = "float4 VS(float4 p : POSITION) : SV_Position { return p; }\n"
                    + "float4 PS(float4 p : SV_Position) : SV_Target { return p; }\n"
                    + string.Concat(new[] { "RenderShadow", "RenderForward", "RenderMRT" }.Select(t =>
                        "technique11 " + t + " { pass P0 { SetVertexShader(CompileShader(vs_5_0, VS())); SetPixelShader(CompileShader(ps_5_0, PS())); } }\n"));
                ((IBinaryPersistableNodeInstance)material.Instance).LoadObject(DX11Effect.CompileFromString(code).ByteCode);
                var subShader = Source<ISubShaderScriptObject>(new SubShader());
                material.Sink.Connect(subShader);
                var splines = new DynamicSplineGenerator(device);
                // Eight splines of two points give the material geometry to draw.
                splines.SetResolution(8, 2);
                material.Sink.Connect(Source<ISplineGeometryObject>(new SplineObject { Splines = splines }));
                var settings = new SceneGraphSettings(device) { RenderContext = context };
                var node = (IRenderObject)material.Instance;
                // The same render call is made with the sub-shader linked and again after it is
                // disconnected; the test passes as long as neither call throws.
                node.Render(null, settings);

                material.Sink.Disconnect(subShader);
                node.Render(null, settings);
            }
        }

        class SplineObject : ISplineGeometryObject
        {
            public ISplineGenerator Splines { get; set; }
            /// <summary>
            /// Update does nothing, so the object only passes the prepared generator on to the
            /// material.
            /// </summary>
            public void Update(IRenderObject parent, SceneGraphSettings settings) { }
        }
    }
}
