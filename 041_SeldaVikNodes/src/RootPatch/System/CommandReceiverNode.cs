/*
 * Receives commands into the local project. AssignContainer builds an OSC command processor over
 * graph commands from the node lister and over timeline commands. The first Evaluate after Enabled
 * is turned on creates a PatchCommandReceiver and connects it to Host and Port, and every later
 * enabled Evaluate flushes that receiver. Turning Enabled off only skips Evaluate, and the
 * receiver is kept.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Commands;
using SeldaVik.Core.Commands.Graph;
using SeldaVik.Core.Commands.Network;
using SeldaVik.Core.Commands.Serialization;
using SeldaVik.Core.Commands.Timeline;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using System;

namespace SeldaVik.Nodes.RootPatch.System
{
    [RootPatchNode(Name = "CommandReceiver", Category = "System", AlwaysRun = true, SystemName = "flt.root.commandReceiver")]
    [LocalOnly]
    public class CommandReceiverNode : IRootNodeInstance, IDisposable
    {
        INodeParameter<bool> enabled;
        INodeParameter<string> host;
        INodeParameter<int> port;
        INodeParameter<bool> connected;
        INodeParameter<int> lastCommandCount;
        private readonly IGlobalNodeLister nodeLister;
        private readonly Project project;
        private readonly TimelineManagerBase timeline;
        /// <summary>
        /// Built once per AssignContainer; it combines the graph and timeline command factories
        /// that commandProcessor is given.
        /// </summary>
        private OSCBaseCommandDictionaryFactory commandDictionary;
        private OSCCommandProcessor commandProcessor;
        private PatchCommandReceiver receiver;

        public CommandReceiverNode(IGlobalNodeLister nodeLister, Project project, TimelineManagerBase timeline)
        {
            this.nodeLister = nodeLister;
            this.project = project;
            this.timeline = timeline;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            enabled = container.CreateParameter("Enabled", false);
            host = container.CreateParameter("Host", "127.0.0.1");
            port = container.CreateParameter("Port", 12777);
            connected = container.CreateParameter("Connected", false);
            lastCommandCount = container.CreateParameter("Command Count", 0);

            this.commandDictionary = new OSCBaseCommandDictionaryFactory(
                  new GraphCommands(this.nodeLister),
                  new TimelineCommandFactory(this.timeline));

            this.commandProcessor = new OSCCommandProcessor(commandDictionary);
        }

        /// <summary>
        /// Applies queued commands on the evaluation thread while the node is enabled, which runs
        /// even if the earlier connect failed.
        /// </summary>
        public void Evaluate()
        {
            if (!enabled.Value)
                return;
            if (this.receiver == null)
            {
                // Each receiver gets a new RuntimeCommandDispatcher, and only one receiver is
                // built per node because this field is never cleared.
                this.receiver = new PatchCommandReceiver(
                    project.MainGraph, timeline, commandProcessor, new RuntimeCommandDispatcher());

                // Connects once using the host and port present when the node is first enabled,
                // and later edits to these parameters do not reconnect.
                try
                {
                    this.receiver.Connect(host.Value, port.Value);
                    // Connected becomes true only after Connect returns; a failure leaves its
                    // previous value, and nothing in this node resets it to false.
                    this.connected.Value = true;
                }
                catch (Exception)
                { }
            }
            receiver.Flush();
        }

        public void Dispose()
        {
      
        }
    }
}
