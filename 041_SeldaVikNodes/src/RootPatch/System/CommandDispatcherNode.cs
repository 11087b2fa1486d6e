/*
 * Runs a ProjectCommandDispatcher for the main graph and timeline on the Port parameter while the
 * node is enabled. The first enabled Evaluate creates the dispatcher, and each enabled Evaluate
 * then reports its send count, flushes it and lists its connected clients in the Connected
 * parameter. Disabling only skips Evaluate, so the dispatcher stays alive until Dispose.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Commands.Network;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using System;
using System.Linq;

namespace SeldaVik.Nodes.RootPatch.System
{
    [RootPatchNode(Name = "CommandDispatcher", Category = "System", AlwaysRun = true, SystemName = "flt.root.commandDispatcher")]
    [LocalOnly]
    public class CommandDispatcherNode : IRootNodeInstance, IDisposable
    {
        INodeParameter<bool> enabled;
        INodeParameter<int> port;
        INodeParameter<string> connected;
        INodeParameter<int> lastCommandCount;
        private readonly TimelineManagerBase timeline;
        private readonly Project project;
        private ProjectCommandDispatcher dispatcher;

        public CommandDispatcherNode(TimelineManagerBase timeline, Project project)
        {
            this.project = project;
            this.timeline = timeline;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            enabled = container.CreateParameter("Enabled", false);
            port = container.CreateParameter("Port", 12777);
            connected = container.CreateParameter("Connected", "");
            lastCommandCount = container.CreateParameter("Command Count", 0);
        }

        public void Evaluate()
        {
            if (!enabled.Value)
                return;
            if (this.dispatcher == null)
            {
                // The port is read only when the node is first enabled, so changing it later has
                // no effect until the node is rebuilt.
                this.dispatcher = new ProjectCommandDispatcher(
                    this.project.MainGraph, this.timeline, port.Value);
            }
            lastCommandCount.Value = dispatcher.LastSendCount;
            dispatcher.Flush();
            // Client entries are joined with no separator, so clients "a" and "b" give "ab".
            connected.Value = String.Concat(dispatcher.ConnectedClients.ToArray());

        }

        public void Dispose()
        {
            // The null-conditional call is needed because the dispatcher exists only if the node
            // was enabled at least once.
            dispatcher?.Dispose();
        }
    }
}
