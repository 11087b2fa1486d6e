using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Commands;
using SeldaVik.Core.Commands.Graph;
using SeldaVik.Core.Commands.Network;
using SeldaVik.Core.Commands.Serialization;
using SeldaVik.Core.Commands.Timeline;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Network;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using Xunit;

namespace SeldaVik.Tests.Network
{
    public class GainNode : IRootNodeInstance
    {
        public void AssignContainer(IRootNodeContainer container) { container.CreateParameter("Gain", 1); }
        public void Evaluate() { }
    }

    [LocalOnly]
    public class LocalGainNode : GainNode { }

    public class GenericGainNode<T> : GainNode { }

    public class CommandNetworkTests
    {
        class Provider : INodeInstanceProvider
        {
            public object GetInstance(Guid id, Type t) => Activator.CreateInstance(t);
            public object GetInstance(Guid id, Type t, Type s) => Activator.CreateInstance(t);
        }

        class Lister : INodeLister
        {
            public List<INodeMetadata> Nodes { get; } = new[] { typeof(GainNode), typeof(LocalGainNode), typeof(GenericGainNode<>) }
                .Select(t => (INodeMetadata)new NodeMetadata(new RootPatchNodeAttribute { Name = t.Name, SystemName = "test." + t.Name },
                    typeof(RootPatch), t.IsGenericTypeDefinition ? (INodeBuilder)new AssemblyGenericTypeNodeBuilder(new Provider(), t) : new AssemblyTypeNodeBuilder(new Provider(), t))).ToList();
            public NodeListerScanResult Rescan() => new NodeListerScanResult(new string[0]);
        }

        static INode Add(GlobalNodeLister lister, MainGraph graph, string systemName, int gain, params Type[] typeArguments)
        {
            lister.TryFindBySystemName(systemName, out INodeMetadata meta);
            var node = (Node)((IInternalPatch)graph.RootPatch).CreateNode(null, new NodeCreationArgs(systemName, 3, 4), new NodeInstanceCreationArguments(meta, typeArguments));
            node.FindParameter("Gain").SetValueAsString(gain.ToString());
            return node;
        }

        static void Until(Func<bool> done, Action step)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            while (!done() && DateTime.UtcNow < end) { step(); Thread.Sleep(10); }
            Assert.True(done());
        }

        [Fact]
        public void EditsReachAPeerOverTcpWithALateJoinerDump()
        {
            var logger = new CompositeLogger();
            var context = new FlareApplicationContext(logger, AppMode.Embedded);
            var lister = new GlobalNodeLister(logger, new INodeLister[] { new Lister() });
            lister.Scan();
            var graphA = new MainGraphFactory(context, lister).Create();
            var graphB = new MainGraphFactory(context, lister).Create();
            var timelineB = new TimelineManagerBase(new Timeline());

            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var dispatcher = new ProjectCommandDispatcher(graphA, new TimelineManagerBase(new Timeline()), port);
            var receiver = new PatchCommandReceiver(graphB, timelineB,
                new OSCCommandProcessor(new OSCBaseCommandDictionaryFactory(new GraphCommands(lister), new TimelineCommandFactory(timelineB))),
                new RuntimeCommandDispatcher());
            try
            {
                // Made before anyone listens: reaches the peer only through the dump on connect.
                var early = Add(lister, graphA, "test.GainNode", 5);
                var local = Add(lister, graphA, "test.LocalGainNode", 6);
                var generic = Add(lister, graphA, "test.GenericGainNode`1", 7, typeof(SharpDX.Vector3));
                dispatcher.Flush();

                receiver.Connect("127.0.0.1", port);
                Until(() => graphB.RootPatch.FindNode(early.Id) != null, () => { dispatcher.Flush(); receiver.Flush(); });
                Assert.Equal("5", ((Node)graphB.RootPatch.FindNode(early.Id)).FindParameter("Gain").Persist);
                Assert.Null(graphB.RootPatch.FindNode(local.Id));
                Assert.IsType<GenericGainNode<SharpDX.Vector3>>(((Node)graphB.RootPatch.FindNode(generic.Id)).NodeInstance);

                // Live edits: a new node, a parameter change, then the node deleted.
                var late = Add(lister, graphA, "test.GainNode", 9);
                Until(() => graphB.RootPatch.FindNode(late.Id) != null, () => { dispatcher.Flush(); receiver.Flush(); });
                Assert.Equal("9", ((Node)graphB.RootPatch.FindNode(late.Id)).FindParameter("Gain").Persist);
                Assert.Equal(3, graphB.RootPatch.Nodes.Count);

                ((AbstractPatch)graphA.RootPatch).RemoveNode(null, late);
                Until(() => graphB.RootPatch.FindNode(late.Id) == null, () => { dispatcher.Flush(); receiver.Flush(); });
                Assert.NotNull(graphB.RootPatch.FindNode(early.Id));
            }
            finally
            {
                dispatcher.Dispose();
                // PatchCommandReceiver has no way to stop its receiving thread.
                ((TcpClientReceiver)typeof(PatchCommandReceiver).GetField("tcpReceiver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(receiver))?.Stop();
            }
        }
    }
}
