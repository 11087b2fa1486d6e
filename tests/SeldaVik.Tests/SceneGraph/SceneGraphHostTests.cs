/*
 * Builds a real main graph on a DirectX 11 device and creates a scene-graph host node in its root
 * patch, then adds a counting renderer to the host's own scene patch and evaluates the host twice.
 * The host must render that root node once per evaluation. Provider returns whatever its Make
 * delegate yields and ignores the requested id and types. That lets the test inject instances it
 * already holds and read their state afterwards.
 */
using System;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Nodes.DX11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using Xunit;

namespace SeldaVik.Tests.SceneGraph
{
    public class SceneGraphHostTests
    {
        private sealed class Provider : INodeInstanceProvider
        {
            /// <summary>
            /// Invoked on every GetInstance call. For the renderer it returns the same object each
            /// time, so the test's reference sees the frames counted by the node in the patch.
            /// </summary>
            public Func<object> Make;
            public object GetInstance(Guid id, Type t) => Make();
            public object GetInstance(Guid id, Type t, Type s) => Make();
        }

        // A root node of the scene graph (a renderer): counts the frames it is asked to render.
        public class CountingRenderer : ISceneGraphNodeInstance, ISceneGraphRootNode
        {
            /// <summary>
            /// Starts at 0 and grows by one per Render call, so it equals the number of frames the
            /// host drew.
            /// </summary>
            public int Frames;
            public void AssignContainer(ISceneGraphNodeContainer container) { }
            public void Render() { Frames++; }
            public void Dispose() { }
        }

        [Fact]
        public void TheSceneGraphHostRendersTheRootNodesOfItsPatchEachTimeItIsEvaluated()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var context = new RenderContext(device);
                var manager = new SceneManagerAggregate(new BasicChildProcessor(), new ImmediateResourceLoader(device, context));
                // Each scene-graph node gets a container built from its metadata m, sharing the
                // test's device and context.
                var factory = new SceneGraphNodeFactory(m => new SceneGraphNodeContainer(m, device, context));
                var logger = new CompositeLogger();
                // An empty node-lister array means no registry nodes are listed. The cast exposes
                // CreateNode on the root patch.
                var root = (IInternalPatch)new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create().RootPatch;

                var hostMeta = new NodeMetadata(new RootPatchNodeAttribute { Name = "SceneDX11", SystemName = "flt.root.dx11.scengraph" }, typeof(RootPatch),
                    new AssemblyTypeNodeBuilder(new Provider { Make = () => new SceneGraphNodeInstance(device, context, manager, null, factory) }, typeof(SceneGraphNodeInstance)));
                var hostNode = root.CreateNode(null, new NodeCreationArgs("SceneDX11", 0, 0), new NodeInstanceCreationArguments(hostMeta));
                var host = (SceneGraphNodeInstance)hostNode.NodeInstance;
                // The renderer has to go into this patch, not the root patch, for the host to
                // treat it as one of its root nodes.
                var scene = (SceneGraphPatch)host.Patch;

                var renderer = new CountingRenderer();
                var rendererMeta = new NodeMetadata(new SceneGraphNodeAttribute { Name = "Renderer", SystemName = "test.renderer" }, typeof(SceneGraphPatch),
                    new AssemblyTypeNodeBuilder(new Provider { Make = () => renderer }, typeof(CountingRenderer)));
                scene.CreateNode(null, new NodeCreationArgs("Renderer", 0, 0), new NodeInstanceCreationArguments(rendererMeta));

                host.Evaluate();
                host.Evaluate();

                // Two evaluations give 2 frames. A skipped render or an extra render per
                // evaluation changes the count.
                Assert.Equal(2, renderer.Frames);
            }
        }
    }
}
