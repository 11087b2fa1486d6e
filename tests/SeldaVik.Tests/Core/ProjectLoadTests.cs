/*
 * Loads a test project from the assembly's embedded resources through a container registered like
 * the program's, then checks the resulting graph, layout, timeline and evaluation. SourceNode and
 * GainNode are the node types the project refers to, found by RootNodeLister through the assembly
 * scan that Compose starts after the container is built. GainNode writes its product to a static
 * field so tests can read the result of an evaluation. The last tests cover the embedded file
 * system's path handling and the application context's timing and end-of-frame order.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Core.IO;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Player.Composition.Factories;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using Xunit;

namespace SeldaVik.Tests.Core
{
    [RootPatchNode(Name = "Source", SystemName = "test.source")]
    public class SourceNode : IRootNodeInstance
    {
        /// <summary>
        /// Created through the container in AssignContainer, which must run before Evaluate; the
        /// loaded project sets the parameter value from its file.
        /// </summary>
        INodeParameter<float> value;
        IDataSource<float> output;
        public void AssignContainer(IRootNodeContainer container) { value = container.CreateParameter("Value", 0f); output = container.CreateDataSource<float>("Output"); }
        public void Evaluate() { output.Value = value.Value; }
    }

    [RootPatchNode(Name = "Gain", SystemName = "test.gain", AlwaysRun = true)]
    public class GainNode : IRootNodeInstance
    {
        /// <summary>
        /// Static, so every GainNode instance and every test shares it; it holds the product from
        /// the most recent Evaluate of any GainNode.
        /// </summary>
        public static float Last;
        public readonly Guid Id;
        INodeParameter<float> gain;
        IDataSink<float> input;
        // The id comes from the node's own child scope.
        public GainNode(IUniqueIdProvider id) { Id = id.UniqueId; }
        /// <summary>
        /// The input defaults to 1, so an unlinked Gain node outputs its gain value unchanged.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container) { input = container.CreateDataSink<float>("Input", 1f); gain = container.CreateParameter("Gain", 1f); }
        public void Evaluate() { Last = input.Value * gain.Value; }
    }

    // The engine's assembly lister made concrete for root patch nodes; it builds its own nodes.
    public class RootNodeLister : AssemblyNodeLister<IRootNodeInstance, RootPatchNodeAttribute>, INodeBuilder
    {
        public RootNodeLister(AssemblyLister lister, INodeInstanceProvider provider) : base(lister, provider) { }
        /// <summary>
        /// Passes itself as the node builder, so metadata found by this lister also creates the
        /// node instances.
        /// </summary>
        protected override INodeMetadata GetMetadata(RootPatchNodeAttribute attribute) => new NodeMetadata(attribute, typeof(RootPatch), this);
    }

    public class ProjectLoadTests
    {
        // As FlareApplicationStarter does: the project's files are resources under "<root>.app".
        internal static EmbeddedFileSystem AppFiles()
        {
            // Resource names start with the SeldaVik.Tests.app prefix, so project paths such as
            // /root.flt resolve relative to it.
            return new EmbeddedFileSystem(typeof(ProjectLoadTests).Assembly, "SeldaVik.Tests.app");
        }

        // The registrations of CompositionRoot for the pieces that compile, with the player's
        // per-node child-scope factory as the instance provider.
        internal static IContainer Compose(Action<ContainerBuilder> register = null)
        {
            var lister = new AssemblyLister();
            lister.AddDomain();

            var builder = new ContainerBuilder();
            builder.RegisterType<GlobalControlLayout>().SingleInstance();
            // A single context serves as both FlareApplicationContext and IFlareContext, built
            // with the resolved logger in embedded mode.
            builder.Register(ctx => new FlareApplicationContext(ctx.Resolve<ILogger>(), AppMode.Embedded)).AsSelf().As<IFlareContext>().SingleInstance();
            builder.RegisterType<Timeline>().SingleInstance();
            builder.RegisterType<TimelineManagerBase>().SingleInstance();
            builder.RegisterType<ClipManagerBase>().SingleInstance();
            builder.RegisterType<Project>().SingleInstance();
            builder.RegisterType<ProjectLoader>().SingleInstance();
            builder.RegisterType<MainGraphFactory>().SingleInstance();
            // Not registered as a single instance, so each resolve produces a new factory.
            builder.RegisterType<NodeInstanceFactory>().As<INodeInstanceProvider>();
            builder.RegisterInstance(lister);
            builder.RegisterType<RootNodeLister>().As<INodeLister>().SingleInstance();
            builder.RegisterType<GlobalNodeLister>().AsSelf().As<IGlobalNodeLister>().SingleInstance();
            builder.RegisterType<CompositeLogger>().As<ILogger>().SingleInstance();
            builder.RegisterType<NullVersionRenamer>().As<IVersionRenamer>();
            builder.RegisterType<NullSystemNotification>().As<ISystemNotification>();
            // Runs before Build so a caller can add or override registrations; later registrations
            // of the same service take precedence in Autofac.
            register?.Invoke(builder);
            var container = builder.Build();
            // The scan runs once the container is built, so the listers can find the node types in
            // the loaded assemblies before any project is loaded.
            container.Resolve<GlobalNodeLister>().Scan();
            return container;
        }

        [Fact]
        public void ProjectLoaderBuildsTheGraphThatThenEvaluates()
        {
            using (var container = Compose())
            {
                var project = container.Resolve<Project>();
                container.Resolve<ProjectLoader>().Load(AppFiles(), "/root.flt");

                var root = (AbstractPatch)project.MainGraph.RootPatch;
                // Names come back in file order, and the nested patch appears as a node named Sub.
                Assert.Equal(new[] { "Source", "Gain", "Sub" }, root.Nodes.Select(n => n.Name));
                // The unknown node is kept as a placeholder; the link from it is dropped.
                Assert.Equal("Gone", Assert.Single(root.InvalidNodes).Name);
                // Only the Source-to-Gain link remains once the link from the unknown node is
                // dropped.
                Assert.Single(root.Links);

                // Parameters are applied from the file: 3 * 2.
                project.MainGraph.Evaluate();
                Assert.Equal(6f, GainNode.Last);

                var inner = root.FindNodeRecursive(new Guid("44444444-4444-4444-4444-444444444444"));
                // The node with this id lives in the patch behind the third root node, which is
                // itself a child of the root.
                Assert.Same(root.Nodes[2].AsPatch().Patch, inner.ParentPatch);
                Assert.Same(root, inner.ParentPatch.ParentPatch);
                Assert.Equal("Inner", root.FindPatchRecursive(inner.ParentPatch.Id).Title);
            }
        }

        [Fact]
        public void GlobalLayoutPlacesNodesOfNestedPatchesAndSkipsUnknownIds()
        {
            using (var container = Compose())
            {
                var project = container.Resolve<Project>();
                container.Resolve<ProjectLoader>().Load(AppFiles(), "/root.flt");

                var layout = project.GlobalLayout.MainLayout;
                // The grid snap is read from the project's layout settings.
                Assert.Equal(20, layout.GridSettings.GridSnap);
                // Nodes from nested patches are placed too; the layout holds exactly one, because
                // entries with unknown ids are skipped.
                var control = Assert.Single(layout.Nodes);
                Assert.Equal("InnerGain", control.Node.Name);
                Assert.Equal(new SharpDX.Rectangle(1, 2, 3, 1), control.SnappedBounds);
            }
        }

        [Fact]
        public void TimelineTrackOnANestedNodeDrivesItsParameter()
        {
            using (var container = Compose())
            {
                var project = container.Resolve<Project>();
                container.Resolve<ProjectLoader>().Load(AppFiles(), "/root.flt");

                var node = project.MainGraph.RootPatch.FindNodeRecursive(new Guid("44444444-4444-4444-4444-444444444444"));
                var gain = (INodeParameter<float>)((Node)node).NodeContainer.GetParameter("Gain");
                var track = Assert.Single(project.Timeline.Timeline.AllTracks);
                Assert.Same(track, project.Timeline.GetTrack(gain));
                // The project defines a single ruler, at time 4.
                Assert.Equal(4f, Assert.Single(project.Timeline.Timeline.Rulers).Time);

                // Handles on the keys make the curve a straight line from (0, 0) to (2, 4).
                project.Timeline.Player.Seek(1);
                project.Timeline.Evaluate();
                // On the line from (0,0) to (2,4), time 1 gives 4 × 1 / 2 = 2, compared to three
                // decimal places.
                Assert.Equal(2f, gain.Value, 3);
            }
        }

        [Fact]
        public void PathSeparatorsMapToResourceNamesAndMissingFilesFail()
        {
            var fs = AppFiles();
            // The leading slash and the path separator are both mapped onto the resource name.
            Assert.Equal("stored text", fs.LoadText("/state/abc.txt"));
            // A backslash path without a leading slash reaches the same resource: "stored text" is
            // 11 bytes.
            Assert.Equal(11, fs.LoadBytes("state\\abc.txt").Length);
            Assert.False(fs.Exists("/clips.json"));
            Assert.Throws<FileNotFoundException>(() => fs.LoadText("/missing.json"));
            // The embedded file system is read-only, so writes throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => Zio.FileSystemExtensions.WriteAllText(fs, "/root.flt", "{}"));
        }

        [Fact]
        public void ContextElapsedStartsAtZeroAndEndFrameRunsQueuedActionsFirst()
        {
            var context = new FlareApplicationContext(new CompositeLogger());
            context.Time = TimeSpan.FromSeconds(10);
            // Elapsed is measured from the first Time set on the context, so it starts at zero.
            Assert.Equal(TimeSpan.Zero, context.Elapsed);
            context.Time = TimeSpan.FromSeconds(10.5);
            Assert.Equal(TimeSpan.FromSeconds(0.5), context.Elapsed);

            var order = "";
            context.RegisterEndFrameAction(() => order += "a");
            // Handlers on OnEndFrame run on every EndFrame, while a registered end-frame action
            // runs only once.
            context.OnEndFrame += (s, e) => order += "e";
            context.EndFrame();
            context.EndFrame();
            // The action runs once, before the handlers of the first frame end.
            Assert.Equal("aee", order);
        }
    }
}
