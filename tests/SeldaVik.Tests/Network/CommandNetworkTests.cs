/*
 * Tests that graph edits made in one main graph reach a second one over loopback TCP. The Peers
 * fixture builds both graphs from the same node lister and starts a ProjectCommandDispatcher
 * serving graph A on a free port. It also makes a PatchCommandReceiver that applies received
 * commands to graph B through an OSC command processor. Tests add nodes to A, connect the
 * receiver, and poll until B shows the change, flushing both sides on every step. Test nodes carry
 * only a Gain parameter; a LocalOnly subclass and an open generic subclass show which nodes cross
 * the connection and how they are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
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
        /// <summary>
        /// Every test node gets a Gain parameter starting at 1; the tests set and read it as a
        /// string.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container) { container.CreateParameter("Gain", 1); }
        public void Evaluate() { }
    }

    /// <summary>
    /// This is the node type the tests expect never to appear on the receiving graph.
    /// </summary>
    [LocalOnly]
    public class LocalGainNode : GainNode { }

    /// <summary>
    /// Being an open generic, this node has to be created with a type argument, and the peer must
    /// rebuild the same closed type.
    /// </summary>
    public class GenericGainNode<T> : GainNode { }

    public class CommandNetworkTests
    {
        class Provider : INodeInstanceProvider
        {
            /// <summary>
            /// A fresh instance is made by reflection for any id, ignoring the second type in the
            /// other overload.
            /// </summary>
            public object GetInstance(Guid id, Type t) => Activator.CreateInstance(t);
            public object GetInstance(Guid id, Type t, Type s) => Activator.CreateInstance(t);
        }

        class Lister : INodeLister
        {
            /// <summary>
            /// Each test type becomes metadata with the system name "test." plus its type name. For
            /// the generic definition that name carries the arity suffix, giving
            /// "test.GenericGainNode`1", and it gets the generic builder.
            /// </summary>
            public List<INodeMetadata> Nodes { get; } = new[] { typeof(GainNode), typeof(LocalGainNode), typeof(GenericGainNode<>) }
                .Select(t => (INodeMetadata)new NodeMetadata(new RootPatchNodeAttribute { Name = t.Name, SystemName = "test." + t.Name },
                    typeof(RootPatch), t.IsGenericTypeDefinition ? (INodeBuilder)new AssemblyGenericTypeNodeBuilder(new Provider(), t) : new AssemblyTypeNodeBuilder(new Provider(), t))).ToList();
            public NodeListerScanResult Rescan() => new NodeListerScanResult(new string[0]);
        }

        static INode Add(GlobalNodeLister lister, MainGraph graph, string systemName, int gain, params Type[] typeArguments)
        {
            lister.TryFindBySystemName(systemName, out INodeMetadata meta);
            // The node is created in the root patch with the metadata found for that system name
            // and any type arguments given.
            var node = (Node)((IInternalPatch)graph.RootPatch).CreateNode(null, new NodeCreationArgs(systemName, 3, 4), new NodeInstanceCreationArguments(meta, typeArguments));
            // The Gain is set after creation, so the value the peer sees is the one passed in.
            node.FindParameter("Gain").SetValueAsString(gain.ToString());
            return node;
        }

        static void Until(Func<bool> done, Action step)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            // Each step runs before the next check, with 10 ms sleeps between, for at most 5
            // seconds.
            while (!done() && DateTime.UtcNow < end) { step(); Thread.Sleep(10); }
            // The final check makes a timeout fail the test here instead of letting it run on.
            Assert.True(done());
        }

        class Peers : IDisposable
        {
            public readonly GlobalNodeLister Lister;
            public readonly MainGraph A, B;
            public readonly ProjectCommandDispatcher Dispatcher;
            public readonly PatchCommandReceiver Receiver;
            public readonly int Port;

            public Peers()
            {
                var logger = new CompositeLogger();
                var context = new FlareApplicationContext(logger, AppMode.Embedded);
                Lister = new GlobalNodeLister(logger, new INodeLister[] { new Lister() });
                Lister.Scan();
                A = new MainGraphFactory(context, Lister).Create();
                B = new MainGraphFactory(context, Lister).Create();
                var timelineB = new TimelineManagerBase(new Timeline());

                // Port 0 lets the system pick a free port; the listener is stopped again so the
                // dispatcher can bind that port.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();

                Dispatcher = new ProjectCommandDispatcher(A, new TimelineManagerBase(new Timeline()), Port);
                // The server starts listening on its own thread: connect only once it does.
                CommandNetworkTests.Until(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == Port), () => { });
                // The receiver's command factory and the receiver itself share timelineB, so
                // commands act on B's own timeline.
                Receiver = new PatchCommandReceiver(B, timelineB,
                    new OSCCommandProcessor(new OSCBaseCommandDictionaryFactory(new GraphCommands(Lister), new TimelineCommandFactory(timelineB))),
                    new RuntimeCommandDispatcher());
            }

            /// <summary>
            /// Nodes are always added to A, the dispatching side.
            /// </summary>
            public INode Add(string systemName, int gain, params Type[] typeArguments) => CommandNetworkTests.Add(Lister, A, systemName, gain, typeArguments);

            /// <summary>
            /// Each poll step flushes the dispatcher and then the receiver, so queued commands move
            /// on before the next check.
            /// </summary>
            public void Until(Func<bool> done) => CommandNetworkTests.Until(done, () => { Dispatcher.Flush(); Receiver.Flush(); });

            public void Dispose()
            {
                // Dispose stops the dispatcher first, then stops the receiver's TCP thread through
                // its private field.
                Dispatcher.Dispose();
                // PatchCommandReceiver has no way to stop its receiving thread.
                ((TcpClientReceiver)typeof(PatchCommandReceiver).GetField("tcpReceiver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Receiver))?.Stop();
            }
        }

        [Fact]
        public void EditsReachAPeerOverTcpWithALateJoinerDump()
        {
            using (var p = new Peers())
            {
                // Made before anyone listens: reaches the peer only through the dump on connect.
                var early = p.Add("test.GainNode", 5);
                var local = p.Add("test.LocalGainNode", 6);
                // The generic node is closed over Vector3, and the test checks that the peer
                // rebuilds that same closed type.
                var generic = p.Add("test.GenericGainNode`1", 7, typeof(SharpDX.Vector3));
                // The flush sends the queued creations while nobody is connected, so only the dump
                // can deliver these nodes.
                p.Dispatcher.Flush();

                p.Receiver.Connect("127.0.0.1", p.Port);
                p.Until(() => p.B.RootPatch.FindNode(early.Id) != null);
                // Persist gives the parameter's stored string, here the Gain set before
                // connecting.
                Assert.Equal("5", ((Node)p.B.RootPatch.FindNode(early.Id)).FindParameter("Gain").Persist);
                // The LocalOnly node is left out of the dump.
                Assert.Null(p.B.RootPatch.FindNode(local.Id));
                Assert.IsType<GenericGainNode<SharpDX.Vector3>>(((Node)p.B.RootPatch.FindNode(generic.Id)).NodeInstance);

                // Live edits: a new node, a parameter change, then the node deleted.
                var late = p.Add("test.GainNode", 9);
                p.Until(() => p.B.RootPatch.FindNode(late.Id) != null);
                Assert.Equal("9", ((Node)p.B.RootPatch.FindNode(late.Id)).FindParameter("Gain").Persist);
                // B then holds three nodes: early, generic and late, with the local one absent.
                Assert.Equal(3, p.B.RootPatch.Nodes.Count);

                ((AbstractPatch)p.A.RootPatch).RemoveNode(null, late);
                // The removal made on A must arrive as a delete on B.
                p.Until(() => p.B.RootPatch.FindNode(late.Id) == null);
                // Only the removed node goes; the dumped one stays.
                Assert.NotNull(p.B.RootPatch.FindNode(early.Id));
            }
        }

        [Fact]
        public void ALateJoinerAfterADroppedClientStillGetsTheDump()
        {
            using (var p = new Peers())
            {
                var node = (Node)p.Add("test.GainNode", 5);
                var dropped = new TcpClient();
                dropped.Connect(IPAddress.Loopback, p.Port);
                // Flushing lets the dispatcher take the raw client in; the test waits until it
                // counts exactly one.
                CommandNetworkTests.Until(() => p.Dispatcher.ConnectedClients.Count == 1, p.Dispatcher.Flush);
                // The client is closed without any message, so the dispatcher learns of it only
                // when a write fails.
                dropped.Close();
                // Edits go on until a write to the closed client fails and it is dropped.
                int gain = 0;
                // Until a failed write drops it, the closed client's RemoteEndPoint may throw (as
                // TcpServerDispatchOnly.ConnectedClients warns): that read counts as not yet dropped.
                CommandNetworkTests.Until(() => { try { return p.Dispatcher.ConnectedClients.Count == 0; } catch (SocketException) { return false; } }, () =>
                {
                    // Each step gives Gain a new value, so every flush has something to write to
                    // the closed client.
                    node.FindParameter("Gain").SetValueAsString((gain++).ToString());
                    p.Dispatcher.Flush();
                });

                // The real receiver connects after the drop and must still receive the dump
                // holding the node.
                p.Receiver.Connect("127.0.0.1", p.Port);
                p.Until(() => p.B.RootPatch.FindNode(node.Id) != null);
            }
        }

        class ReceiverProvider : INodeInstanceProvider
        {
            public readonly object Node;
            /// <summary>
            /// One CommandReceiverNode is made up front and handed out for every request, so the
            /// test holds the very instance the graph uses.
            /// </summary>
            public ReceiverProvider(IGlobalNodeLister lister, Project project) => Node = new SeldaVik.Nodes.RootPatch.System.CommandReceiverNode(lister, project, project.Timeline);
            public object GetInstance(Guid id, Type t) => Node;
            public object GetInstance(Guid id, Type t, Type s) => Node;
        }

        // The command receiver node (flt.root.commandReceiver) made with Enabled off, as it is
        // by default, neither connects nor takes the peer's graph; once enabled, it does both.
        [Fact]
        public void CommandReceiverNodeConnectsOnlyOnceEnabled()
        {
            using (var p = new Peers())
            {
                var early = p.Add("test.GainNode", 5);
                var context = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                // This separate project, with its own main graph, is the receiving side.
                var project = new Project(new SeldaVik.Runtime.ControlLayout.GlobalControlLayout(), context, new MainGraphFactory(context, p.Lister), new TimelineManagerBase(new Timeline()), new ClipManagerBase());
                var provider = new ReceiverProvider(p.Lister, project);
                // The metadata uses the receiver's real system name and builds the provider's node
                // type.
                var meta = new NodeMetadata(new RootPatchNodeAttribute { Name = "CommandReceiver", SystemName = "flt.root.commandReceiver" },
                    typeof(RootPatch), new AssemblyTypeNodeBuilder(provider, provider.Node.GetType()));
                var receiver = (Node)((IInternalPatch)project.MainGraph.RootPatch).CreateNode(null, new NodeCreationArgs("flt.root.commandReceiver", 0, 0), new NodeInstanceCreationArguments(meta));
                // The node is pointed at the dispatcher's port but stays off until Enabled is set.
                receiver.FindParameter("Port").SetValueAsString(p.Port.ToString());
                // Evaluate is driven by hand, once per simulated frame.
                var evaluate = (Action)((IRootNodeInstance)receiver.NodeInstance).Evaluate;
                try
                {
                    // About ten frames pass while off, with the dispatcher flushed on each.
                    for (int i = 0; i < 10; i++) { p.Dispatcher.Flush(); evaluate(); Thread.Sleep(10); }
                    // Connected reads as "0" and the peer's node is absent: nothing was received.
                    Assert.Equal("0", receiver.FindParameter("Connected").Persist);
                    Assert.Null(project.MainGraph.RootPatch.FindNode(early.Id));

                    receiver.FindParameter("Enabled").SetValueAsString("1");
                    // After enabling, frames run until the dispatched node appears in the
                    // project's graph.
                    CommandNetworkTests.Until(() => project.MainGraph.RootPatch.FindNode(early.Id) != null, () => { p.Dispatcher.Flush(); evaluate(); });
                    Assert.Equal("1", receiver.FindParameter("Connected").Persist);
                }
                finally
                {
                    // The node's private "receiver" field is checked for null before its TCP
                    // thread is stopped.
                    var patchReceiver = provider.Node.GetType().GetField("receiver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider.Node);
                    if (patchReceiver != null)
                        ((TcpClientReceiver)typeof(PatchCommandReceiver).GetField("tcpReceiver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(patchReceiver))?.Stop();
                }
            }
        }
    }
}
