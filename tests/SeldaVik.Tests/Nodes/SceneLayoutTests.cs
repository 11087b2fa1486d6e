/*
 * Builds the main graph with a scene layout node that reads a temporary folder of JSON layouts,
 * plus a transform layout node fed by it, then checks the transform handed out for one client.
 * Each test instance gets its own folder, created in the constructor and deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Patches.DX11.RootPatch;
using SeldaVik.Patches.DX11.RootPatch.Layout;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.Nodes
{
    /// <summary>
    /// xUnit calls Dispose after each test, so the temporary folder is removed even when the test
    /// fails.
    /// </summary>
    public class SceneLayoutTests : IDisposable
    {
        class Provider : INodeInstanceProvider
        {
            /// <summary>
            /// Nodes here are built with their parameterless constructors; both overloads ignore
            /// the id and the extra type.
            /// </summary>
            public object GetInstance(Guid id, Type t) => Activator.CreateInstance(t);
            public object GetInstance(Guid id, Type t, Type s) => Activator.CreateInstance(t);
        }

        /// <summary>
        /// A new GUID per instance keeps each instance's folder apart from any other.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "seldavik-layout-" + Guid.NewGuid().ToString("N"));
        readonly FlareApplicationContext context = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
        readonly MainGraph graph;
        readonly IInternalPatch patch;

        public SceneLayoutTests()
        {
            Directory.CreateDirectory(folder);
            graph = new MainGraphFactory(context, new GlobalNodeLister(new CompositeLogger(), new INodeLister[0])).Create();
            patch = (IInternalPatch)graph.RootPatch;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        INode Add(Type type)
        {
            var attribute = new RootPatchNodeAttribute { Name = type.Name, SystemName = "test." + type.Name, AlwaysRun = true };
            var meta = new NodeMetadata(attribute, typeof(RootPatch), new AssemblyTypeNodeBuilder(new Provider(), type));
            return patch.CreateNode(null, new NodeCreationArgs(type.Name, 0, 0), new NodeInstanceCreationArguments(meta));
        }

        static INodeParameter<T> Parameter<T>(INode node, string name)
        {
            // Single throws if no parameter, or more than one, has the name.
            return (INodeParameter<T>)((Node)node).NodeContainer.Parameters.Single(p => p.Name == name);
        }

        // A folder of scene layouts (flt.root.scenelayout) feeds the transform layout
        // (flt.root.trlayout), which hands on this cluster client's transform of the scene picked by
        // Index; in the player (Embedded) the layout applies whatever the Master toggle says.
        [Fact]
        public void TransformLayoutGivesThisClientsTransformOfThePickedScene()
        {
            // Each transform is 16 numbers in row order: the identity first, then one with 5 in
            // the first place of its last row.
            File.WriteAllText(Path.Combine(folder, "a.json"),
                "{\"Transforms\": [[1,0,0,0, 0,1,0,0, 0,0,1,0, 0,0,0,1], [1,0,0,0, 0,1,0,0, 0,0,1,0, 5,0,0,1]]}");
            context.ClientID = 3;

            var scenes = Add(typeof(SceneLayoutNode));
            var layout = Add(typeof(TransformLayoutNode));
            patch.AddLink(null, scenes.Pins.Single(p => p.Name == "Layouts"), layout.Pins.Single(p => p.Name == "Layouts"));
            Parameter<string>(scenes, "Folder").Value = folder;
            Parameter<bool>(layout, "Master").Value = false;
            graph.Evaluate();

            // Client 3 of a two-client layout wraps to the second transform.
            var transform = ((IDataSource<Matrix>)layout.Pins.Single(p => p.Name == "Transform").RawInstance).Value;
            // Matrix.Translation(5, 0, 0) matches the second transform, whose last row holds the x
            // offset of 5.
            Assert.Equal(Matrix.Translation(5, 0, 0), transform);
        }
    }
}
