/*
 * Builds two registry nodes, the deferred renderer and the bokeh post effect, and checks what they
 * expose. The renderer is resolved from an Autofac container that also holds a profiler, so the
 * test can read the timings the node reports. A root pin factory stands in for the renderer's
 * sub-patch, and its Output pin carries the rendered target. Width, Height and Profile are set
 * through the node's pins, and the rendering runs inside one application frame.
 */
using System;
using System.Linq;
using Autofac;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Tests.Effects;
using Xunit;

namespace SeldaVik.Tests.SceneGraph
{
    public class DefferedRendererNodeTests
    {
        // Nodes resolved from a container holding the profiler as the player's DX11Module registers it.
        class Provider : INodeInstanceProvider
        {
            public readonly IContainer Scope;
            public Provider()
            {
                var builder = new ContainerBuilder();
                // Registered as a single instance, so the test resolves the same profiler object
                // that the node received and can read its timings.
                builder.RegisterType<UIProfiler>().As<IUIProfiler>().SingleInstance();
                // Resolving the node through the container lets Autofac supply the profiler to its
                // constructor.
                builder.RegisterType<SceneGraphDefferedNode>();
                Scope = builder.Build();
            }
            /// <summary>
            /// Both overloads resolve only by type and ignore the id and the second type.
            /// </summary>
            public object GetInstance(Guid id, Type t) => Scope.Resolve(t);
            public object GetInstance(Guid id, Type t, Type s) => Scope.Resolve(t);
        }

        // The registry's deferred renderer (flt.dx11.sg.deffered) made in a scene-graph
        // container as the scene-graph patch makes it, with Profile on: its root pin hands out the
        // albedo target at the set size and the GPU times of its render and post passes reach the
        // player's profiler.
        [Fact]
        public void DefferedRendererPublishesItsTargetAndReportsProfiledPasses()
        {
            ProgramDataFolder.Use();
            var provider = new Provider();
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var attribute = (SceneGraphNodeAttribute)typeof(SceneGraphDefferedNode).GetCustomAttributes(typeof(SceneGraphNodeAttribute), false).Single();
                var meta = new SceneGraphNodeMetadata();
                meta.Initialize(new AssemblyTypeNodeBuilder(provider, typeof(SceneGraphDefferedNode)), attribute);

                var node = new Node(new NodeCreationArgs("Deffered", 0, 0));
                var pins = new SceneGraphPinFactory();
                pins.SetNode(node);
                var container = new SceneGraphNodeContainer(new SceneManagerAggregate(new BasicChildProcessor(), null), device, context);
                container.Construct(node.Id, pins, flare, new NodeInstanceCreationArguments(meta));
                var renderer = (SceneGraphDefferedNode)container.Instance;
                var root = new RootPatchPinFactory();
                var rootNode = new Node(new NodeCreationArgs("Root", 0, 0));
                root.SetNode(rootNode);
                // The renderer publishes through this root factory, and the Output pin read below
                // belongs to rootNode.
                renderer.SetSubPinFactory(root);

                SceneGraphNodes.Set(container, "Width", 64);
                SceneGraphNodes.Set(container, "Height", 32);
                SceneGraphNodes.Set(container, "Profile", true);
                // Render runs between BeginFrame and EndFrame, and the timings are read before the
                // frame ends.
                flare.BeginFrame();
                renderer.Render();

                // The albedo target on Output matches the 64 × 32 size set through the pins and
                // uses a 16-bit float RGBA format.
                var output = ((SeldaVik.Core.IDataSource<IDxTexture2D>)rootNode.Pins.Single(p => p.Name == "Output").RawInstance).Value;
                Assert.Equal(64, output.Width);
                Assert.Equal(32, output.Height);
                Assert.Equal(SharpDX.DXGI.Format.R16G16B16A16_Float, output.Format);
                var timings = ((UIProfiler)provider.Scope.Resolve<IUIProfiler>()).Timings;
                // With Profile on, both the Render and the PostProc passes leave an entry in the
                // profiler.
                Assert.True(timings.ContainsKey("Render") && timings.ContainsKey("PostProc"));
                flare.EndFrame();
            }
        }

        // The registry's bokeh node (flt.dx11.sg.post.bokeh) names the pins of its property bag by
        // their Name attribute, and a property without one by its words ("DownScale": "Down Scale").
        [Fact]
        public void BokehNodeNamesItsPropertyPinsByWords()
        {
            ProgramDataFolder.Use();
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var bokeh = SceneGraphNodes.Create(device, context, flare, "flt.dx11.sg.post.bokeh");
                // Collects the display name of every parameter pin, and both names from the
                // property bag must appear among them.
                var names = bokeh.Parameters.Select(p => p.Name).ToList();
                Assert.Contains("Min Blur", names);
                Assert.Contains("Down Scale", names);
            }
        }
    }
}
