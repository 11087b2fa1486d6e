/*
 * Tests graph evaluation. The small node classes at the top create their pins through the
 * container in AssignContainer and report results through static fields. The tests read those
 * fields after evaluating a main graph, an automaton patch or a cached evaluator. Static values
 * carry over between tests, so each test reads them right after its own evaluation or sets them
 * first. The tests also cover int-to-float conversion on links, pin pruning in bulk updates,
 * system-name lookup in a composed container, per-slice state and when input pins are synced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core.Application;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using Autofac;
using Xunit;

namespace SeldaVik.Tests.Engine
{
    /// <summary>
    /// Source node that writes whatever Next holds at evaluation time, so a test can change the
    /// value between evaluations.
    /// </summary>
    public class ConstantNode : IRootNodeInstance
    {
        public static float Next = 3f;
        IDataSource<float> output;
        public void AssignContainer(IRootNodeContainer container) { output = container.CreateDataSource<float>("Output"); }
        public void Evaluate() { output.Value = Next; }
    }

    /// <summary>
    /// Sink node that stores double its input in Last and counts its runs in Runs.
    /// </summary>
    public class DoubleNode : IRootNodeInstance
    {
        public static float Last;
        public static int Runs;
        IDataSink<float> input;
        /// <summary>
        /// The sink falls back to 1f when nothing is linked, which would make Last 2.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container) { input = container.CreateDataSink<float>("Input", 1f); }
        public void Evaluate() { Runs++; Last = input.Value * 2; }
    }

    /// <summary>
    /// Fixed int source of 4; through the int-to-float link and DoubleNode this becomes 8.
    /// </summary>
    public class IntNode : IRootNodeInstance
    {
        IDataSource<int> output;
        public void AssignContainer(IRootNodeContainer container) { output = container.CreateDataSource<int>("Output"); }
        public void Evaluate() { output.Value = 4; }
    }

    public class ParamNode : IRootNodeInstance
    {
        public static IRootNodeContainer Container;
        /// <summary>
        /// Creates A with default 1 and B with default 2, and exposes the container so a test can
        /// repeat parameter creation inside a bulk update.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container) { Container = container; container.CreateParameter("A", 1); container.CreateParameter("B", 2); }
        public void Evaluate() { }
    }

    public class CollectorNode : IRootNodeInstance
    {
        public static IRootNodeContainer Container;
        /// <summary>
        /// Exposes the container so a test can create the same Items collector again during a bulk
        /// update.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container) { Container = container; container.CreateDataSinkCollector<float>(new PropertyMetadata("Items")); }
        public void Evaluate() { }
    }

    public class EventParamNode : IRootNodeInstance
    {
        public static IRootNodeContainer Container;
        /// <summary>
        /// One event pin and one data pin, so a bulk update can show which kind survives when
        /// nothing is requested again.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container) { Container = container; container.CreateEventSource<float>("Events"); container.CreateDataSink<float>("Input", 1f); }
        public void Evaluate() { }
    }

    public class SameNameNode : IRootNodeInstance
    {
        public static IRootNodeContainer Container;
        /// <summary>
        /// A sink and a source share the name Value, so a bulk update must tell them apart by
        /// direction.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container) { Container = container; container.CreateDataSink<float>("Value", 1f); container.CreateDataSource<float>("Value"); }
        public void Evaluate() { }
    }

    public class AutoSource : IAutomatonNodeInstance
    {
        IDataSource<float> output;
        public void AssignContainer(IAutomatonNodeContainer container) { output = container.CreateSource<float>("Output"); }
        /// <summary>
        /// Automaton source writing 2.5; AutoSink adds 1, giving 3.5.
        /// </summary>
        public void Evaluate() { output.Value = 2.5f; }
    }

    public class AutoSink : IAutomatonNodeInstance
    {
        public static float Last;
        IDataSink<float> input;
        public void AssignContainer(IAutomatonNodeContainer container) { input = container.CreateSink<float>("Input", 1f); }
        public void Evaluate() { Last = input.Value + 1; }
    }

    /// <summary>
    /// Per-instance state for the stateful slicewise nodes: Add keeps a running Sum and returns the
    /// new total.
    /// </summary>
    public class Accumulator
    {
        public float Sum;
        public float Add(float x) { Sum += x; return Sum; }
    }

    public class GraphEvaluationTests
    {
        // As AppNodeLister does: the method is handed to the node before its container.
        class MethodNodeBuilder : INodeBuilder
        {
            /// <summary>
            /// Makes the node object; that object must implement IMethodAssigner or the cast below
            /// throws.
            /// </summary>
            public Func<object> Make;
            public object CreateNode(Guid id, NodeInstanceCreationArguments args)
            {
                var node = (IMethodAssigner)Make();
                // The node gets Accumulator.Add with a null first argument before it is returned;
                // the patch assigns its container only after this.
                node.SetMethod(null, typeof(Accumulator).GetMethod("Add"));
                return node;
            }
        }

        class Provider : INodeInstanceProvider
        {
            /// <summary>
            /// Both overloads ignore the id and the second type and call the parameterless
            /// constructor of t.
            /// </summary>
            public object GetInstance(Guid id, Type t) => Activator.CreateInstance(t);
            public object GetInstance(Guid id, Type t, Type s) => Activator.CreateInstance(t);
        }

        /// <summary>
        /// Builds root-patch metadata around AssemblyTypeNodeBuilder and creates the node in the
        /// patch. The tests set alwaysRun only on the downstream node, yet the linked source still
        /// runs, as the main-graph test shows by its changing result.
        /// </summary>
        static INode Add(IInternalPatch patch, Type type, string systemName, bool alwaysRun)
        {
            var attribute = new RootPatchNodeAttribute { Name = type.Name, SystemName = systemName, AlwaysRun = alwaysRun };
            var meta = new NodeMetadata(attribute, typeof(RootPatch), new AssemblyTypeNodeBuilder(new Provider(), type));
            return patch.CreateNode(null, new NodeCreationArgs(type.Name, 0, 0), new NodeInstanceCreationArguments(meta));
        }

        [Fact]
        public void MainGraphEvaluatesLinkedRootNodes()
        {
            var logger = new SeldaVik.Core.Application.CompositeLogger();
            var context = new FlareApplicationContext(logger, AppMode.Embedded);
            var graph = new MainGraphFactory(context, new GlobalNodeLister(logger, new INodeLister[0])).Create();
            var patch = (IInternalPatch)graph.RootPatch;

            var source = Add(patch, typeof(ConstantNode), "test.const", false);
            var sink = Add(patch, typeof(DoubleNode), "test.double", true);
            // Links the source's Output pin to the sink's Input pin, both found by name.
            patch.AddLink(null, source.Pins.Single(p => p.Name == "Output"), sink.Pins.Single(p => p.Name == "Input"));

            ConstantNode.Next = 3f;
            graph.Evaluate();
            // 3 doubled gives 6; with Next set to 5 the next evaluation gives 10, so each
            // evaluation reads the source again.
            Assert.Equal(6f, DoubleNode.Last);

            ConstantNode.Next = 5f;
            graph.Evaluate();
            Assert.Equal(10f, DoubleNode.Last);
        }
    
        [Fact]
        public void LinkConvertsIntSourceIntoFloatSink()
        {
            var logger = new SeldaVik.Core.Application.CompositeLogger();
            var registry = TypeConverterRegistry.Registry;
            // Replaces the global converter registry with one that holds only int-to-float; the
            // finally block restores the previous registry for the other tests.
            TypeConverterRegistry.Registry = new TypeConverterRegistry(new ITypeConverterFactory[] { new SeldaVik.Runtime.Converters.IntToFloatConverterFactory() }, logger);
            try
            {
                var graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
                var patch = (IInternalPatch)graph.RootPatch;
                var source = Add(patch, typeof(IntNode), "test.int", false);
                var sink = Add(patch, typeof(DoubleNode), "test.double", true);
                patch.AddLink(null, source.Pins.Single(p => p.Name == "Output"), sink.Pins.Single(p => p.Name == "Input"));
                graph.Evaluate();
                // 4 converted to 4f and doubled gives 8.
                Assert.Equal(8f, DoubleNode.Last);
            }
            finally
            {
                TypeConverterRegistry.Registry = registry;
            }
        }

        [Fact]
        public void BulkUpdateDropsParametersNotRequestedAgain()
        {
            var logger = new SeldaVik.Core.Application.CompositeLogger();
            var graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
            Add((IInternalPatch)graph.RootPatch, typeof(ParamNode), "test.param", false);
            var c = ParamNode.Container;
            // A is set to 7 before the update so the test can see whether the value survives
            // re-creation.
            c.Parameters.Single(p => p.Name == "A").SetValueAsString("7");
            c.BeginBulkUpdate();
            // Only A is requested again. EndBulkUpdate drops B, and the returned A keeps 7 instead
            // of its default 1.
            var a = c.CreateParameter("A", 1);
            c.EndBulkUpdate();
            Assert.Equal(new[] { "A" }, c.Parameters.Select(p => p.Name).ToArray());
            Assert.Equal(7, a.Value);
        }
    
        [Fact]
        public void BulkUpdateKeepsTheSinkCollectorCreatedDuringIt()
        {
            var logger = new SeldaVik.Core.Application.CompositeLogger();
            var graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
            var node = Add((IInternalPatch)graph.RootPatch, typeof(CollectorNode), "test.collector", false);
            var c = CollectorNode.Container;
            c.BeginBulkUpdate();
            // The collector created during the update is itself one of the node's pins afterwards.
            var items = c.CreateDataSinkCollector<float>(new PropertyMetadata("Items"));
            c.EndBulkUpdate();
            Assert.Contains(node.Pins, p => p.RawInstance == items);
        }

        [Fact]
        public void BulkUpdateKeepsTheEventPinsAndPrunesDataPins()
        {
            var logger = new SeldaVik.Core.Application.CompositeLogger();
            var graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
            var node = Add((IInternalPatch)graph.RootPatch, typeof(EventParamNode), "test.eventparam", false);
            var c = EventParamNode.Container;
            c.BeginBulkUpdate();
            // An empty update removes the data sink Input but keeps the event source Events.
            c.EndBulkUpdate();
            Assert.Equal(new[] { "Events" }, node.Pins.Select(p => p.Name).ToArray());
        }

        [Fact]
        public void BulkUpdateKeepsAnInputAndAnOutputOfTheSameName()
        {
            var logger = new SeldaVik.Core.Application.CompositeLogger();
            var graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
            var node = Add((IInternalPatch)graph.RootPatch, typeof(SameNameNode), "test.samename", false);
            // Snapshot of the pin objects before the update.
            var pins = node.Pins.ToArray();
            var c = SameNameNode.Container;
            c.BeginBulkUpdate();
            c.CreateDataSink<float>("Value", 1f);
            c.CreateDataSource<float>("Value");
            c.EndBulkUpdate();
            // The same pin objects come back in the same order: the sink and the source named
            // Value are each matched, and neither is replaced.
            Assert.Equal(pins, node.Pins.ToArray());
        }

        [Fact]
        public void SystemNameResolvesToItsNodeClassBuiltInAChildScope()
        {
            // Reuses the container composition from ProjectLoadTests, so the registered listers
            // and the GainNode come from there.
            using (var container = SeldaVik.Tests.Core.ProjectLoadTests.Compose())
            {
                var lister = container.Resolve<IGlobalNodeLister>();
                // An unknown system name gives false instead of throwing.
                Assert.False(lister.TryFindBySystemName("test.missing", out _));
                Assert.True(lister.TryFindBySystemName("TEST.Gain", out var gain));
                Assert.True(lister.TryFindBySystemName("flt.automaton.rootpatch", out var sub));

                var root = (IInternalPatch)container.Resolve<Project>().MainGraph.RootPatch;
                // Two nodes are made from the same metadata so the test can compare their ids.
                var a = root.CreateNode(null, new NodeCreationArgs("A", 0, 0), new NodeInstanceCreationArguments(gain));
                var b = root.CreateNode(null, new NodeCreationArgs("B", 0, 0), new NodeInstanceCreationArguments(gain));
                // Each node gets its own id from its scope; the sub patch gets the lister from the root.
                Assert.Equal(a.Id, Assert.IsType<SeldaVik.Tests.Core.GainNode>(a.NodeInstance).Id);
                Assert.Equal(b.Id, ((SeldaVik.Tests.Core.GainNode)b.NodeInstance).Id);
                Assert.NotEqual(a.Id, b.Id);
                var p = root.CreateNode(null, new NodeCreationArgs("P", 0, 0), new NodeInstanceCreationArguments(sub));
                // A sub patch takes its node's id and has the root as its parent.
                Assert.Equal(p.Id, p.AsPatch().Patch.Id);
                Assert.Same(root, p.AsPatch().Patch.ParentPatch);

                // The same system name listed twice stops the scan.
                var twice = new GlobalNodeLister(new SeldaVik.Core.Application.CompositeLogger(), new[] { container.Resolve<INodeLister>(), container.Resolve<INodeLister>() });
                Assert.Throws<InvalidOperationException>(() => twice.Scan());
            }
        }

        [Fact]
        public void StatefulSlicewiseNodesKeepOneStatePerSlice()
        {
            // The plain slicewise node starts each slice from a new Accumulator, with Sum 0; the
            // import variant starts from its factory, with Sum 100.
            var makers = new Func<object>[] {
                () => new RootStatefulFunctionSlicewiseNode<Accumulator>(),
                () => new RootStatefulFunctionSlicewiseNodeWithImport<Accumulator>(() => new Accumulator { Sum = 100 }) };
            // Starting sums for the two makers, in the same order as makers.
            var start = new[] { 0f, 100f };
            for (int m = 0; m < 2; m++)
            {
                var logger = new SeldaVik.Core.Application.CompositeLogger();
                var graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
                var meta = new NodeMetadata(new RootPatchNodeAttribute { Name = "Acc", SystemName = "test.acc", AlwaysRun = true }, typeof(RootPatch), new MethodNodeBuilder { Make = makers[m] });
                var node = ((IInternalPatch)graph.RootPatch).CreateNode(null, new NodeCreationArgs("Acc", 0, 0), new NodeInstanceCreationArguments(meta));
                // The node's only data sink, found by direction and pin type.
                var input = (IDataSinkPinInstance)node.Pins.Single(p => p.Direction == PinDirection.Sink && p.PinType == PinType.Data).RawInstance;
                var output = (IDataSourcePinInstance)node.Pins.Single(p => p.Name == "Output").RawInstance;

                // Two evaluations with (1,2) give 2 and 4. The third with (1,2,5) gives 3, 6 and
                // 5, because the new slice starts fresh; with the import variant the results are
                // 103, 106 and 105.
                input.SetUserValue(new SeldaVik.Core.Collections.Spread<float>(new[] { 1f, 2f }));
                graph.Evaluate();
                graph.Evaluate();
                input.SetUserValue(new SeldaVik.Core.Collections.Spread<float>(new[] { 1f, 2f, 5f }));
                graph.Evaluate();
                // The new third slice starts from a fresh state.
                var s0 = start[m];
                Assert.Equal(new[] { s0 + 3, s0 + 6, s0 + 5 }, (SeldaVik.Core.Collections.Spread<float>)output.RawValue);
            }
        }

        [Fact]
        public void MainOutputHandsItselfToTheSliderLinkedToItsControlPin()
        {
            var logger = new SeldaVik.Core.Application.CompositeLogger();
            var graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
            var patch = (IInternalPatch)graph.RootPatch;
            var output = Add(patch, typeof(SeldaVik.Nodes.RootPatch.MainOutputNode), "test.mainoutput", true);
            var slider = Add(patch, typeof(SeldaVik.Nodes.RootPatch.SliderOutputNode), "test.slider", true);
            var control = slider.Pins.Single(p => p.Name == "control");
            SeldaVik.Nodes.RootPatch.IControlContainer received = null;
            ((IEventSinkPin<SeldaVik.Nodes.RootPatch.IControlContainer>)control.RawInstance).OnConnect += state => received = state;
            patch.AddLink(null, output.Pins.Single(p => p.Name == "control"), control);
            // The output node's instance itself is passed to the slider on connect.
            Assert.Same(output.NodeInstance, received);
        }

        [Fact]
        public void AutomatonPatchEvaluatesLinkedAutomatonNodes()
        {
            var logger = new SeldaVik.Core.Application.CompositeLogger();
            // The automaton patch is built directly with an empty lister and initialized before
            // any node is added.
            var patch = new SeldaVik.Graph.Model.AutomatonPatch(new GlobalNodeLister(logger, new INodeLister[0]));
            patch.Initialize(new FlareApplicationContext(logger, AppMode.Embedded));
            // Local helper like Add, but with AutomatonNodeAttribute and the automaton patch type
            // in the metadata.
            INode Make(Type t, bool always) => patch.CreateNode(null, new NodeCreationArgs(t.Name, 0, 0), new NodeInstanceCreationArguments(
                new NodeMetadata(new AutomatonNodeAttribute { Name = t.Name, SystemName = "test." + t.Name, AlwaysRun = always }, typeof(SeldaVik.Graph.Model.AutomatonPatch), new AssemblyTypeNodeBuilder(new Provider(), t))));
            var source = Make(typeof(AutoSource), false);
            var sink = Make(typeof(AutoSink), true);
            patch.AddLink(null, source.Pins.Single(p => p.Name == "Output"), sink.Pins.Single(p => p.Name == "Input"));
            patch.Evaluate();
            // 2.5 from the source plus 1 gives 3.5.
            Assert.Equal(3.5f, AutoSink.Last);
        }

        /// <summary>A pin that counts the times it is synced.</summary>
        sealed class SyncedPin : IPin, IPinInstance, ISynchronizable
        {
            /// <summary>
            /// Counts the calls to Sync.
            /// </summary>
            public int Syncs;
            /// <summary>
            /// Reports AlwaysSync while IsConnected is false, so the pin is synced even without a
            /// link.
            /// </summary>
            public bool AlwaysSync => true;
            public void Sync() => Syncs++;
            public IPinInstance RawInstance => this;
            public string Name { get => "Input"; set { } }
            public PinDirection Direction => PinDirection.Sink;
            public PinType PinType => PinType.Data;
            public bool IsConnected => false;
            public IReadOnlyList<IPin> ConnectedPins => new IPin[0];
            public int Order { get; set; }
            public PropertyMetadata Metadata => null;
            public SharpDX.Vector2 Position => default(SharpDX.Vector2);
            public INode ParentNode => null;
            public bool IsVisible { get; set; }
            public bool AllowConnect(IPin other, bool replace) => false;
            public void Connect(IPin otherpin) { }
            public void Disconnect(IPin otherpin) { }
            public event EventHandler OrderChanged { add { } remove { } }
        }

        /// <summary>A node holding only the given pins.</summary>
        sealed class PinsNode : INode
        {
            public IReadOnlyList<IPin> Pins { get; set; }
            public IPatch ParentPatch => null;
            public INodeMetadata Metadata => null;
            public IContent InnerContent { get; set; }
            /// <summary>
            /// A ParamNode instance only fills the property; its AssignContainer is never called
            /// here.
            /// </summary>
            public INodeInstance NodeInstance { get; } = new ParamNode();
            public Guid Id => Guid.Empty;
            public string Name => "Pins";
            public string Title => "Pins";
            public float PositionX => 0;
            public float PositionY => 0;
            public event EventHandler Renamed { add { } remove { } }
            public event EventHandler ContentChanged { add { } remove { } }
        }

        [Fact]
        public void CachedEvaluatorSyncsTheInputPinsBeforeEachNodeInTheSortedList()
        {
            var pin = new SyncedPin();
            int synced = -1;
            // Turns on the sorted-list path, which is the path under test.
            var evaluator = new SeldaVik.Core.Engine.Patch.Evaluation.CachedPatchEvaluator { UseSortedList = true };
            // The callback records Syncs at the moment the node runs.
            evaluator.AttachNode(new PinsNode { Pins = new IPin[] { pin } }, () => synced = pin.Syncs, true);

            evaluator.Evaluate();

            // 1 means the pin was synced once, before the node ran; 0 would mean after, and -1
            // that the node never ran.
            Assert.Equal(1, synced);
        }
    }
}
