/*
 * Serves the project to TCP clients as OSC bundles. One PatchCommandDispatcher per patch, starting
 * with the root and automaton patches and growing as child patches are added, plus a
 * TimelineCommandDispatcher, append change messages to a shared current bundle. Newly connected
 * clients are queued, and each Flush sends every queued client a full dump of root, automaton and
 * timeline state, then broadcasts the pending change bundle to all clients. Flush is the only
 * point at which anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SeldaVik.Core.Commands.DTO.PatchDescriptorDTOs;
using SeldaVik.Core.Commands.Serialization;
using SeldaVik.Core.Commands.Serializers;
using SeldaVik.Core.IO;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Network;
using SeldaVik.Core.Serialization;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Core.Commands.Network
{
	public class ProjectCommandDispatcher : IDisposable
	{
		private readonly MainGraph mainGraph;
		private readonly TimelineManagerBase timelineManager;
		private TcpServerDispatchOnly tcpDispatcher;
		private List<PatchCommandDispatcher> commandFactories = new List<PatchCommandDispatcher>();
		private TimelineCommandDispatcher timelineDispatcher;
		private OSCBundle currentBundle = new OSCBundle();
		/// <summary>
		/// Ids of clients still waiting for a full state dump, guarded by syncRoot since both the
		/// NewClient handler and Flush touch it.
		/// </summary>
		private Queue<int> dumpClientTasks = new Queue<int>();
		private object syncRoot = new object();

		public IReadOnlyList<string> ConnectedClients { get { return tcpDispatcher.ConnectedClients; } }

		public int LastSendCount { get; private set; }

		public ProjectCommandDispatcher(MainGraph mainGraph,TimelineManagerBase timelineManager, int port)
		{
			if (mainGraph == null) throw new ArgumentNullException("mainGraph");
			if (timelineManager == null) throw new ArgumentNullException("timelineManager");
			this.mainGraph = mainGraph;
			this.timelineManager = timelineManager;

			tcpDispatcher = new TcpServerDispatchOnly(port);
			tcpDispatcher.NewClient += TcpDispatcher_NewClient;

			RegisterCommandFactory(this.mainGraph.RootPatch);
			RegisterCommandFactory(this.mainGraph.AutomatonPatch);
			// The lambda reads currentBundle when each message arrives, so timeline messages land
			// in whichever bundle is current after Flush replaces it.
			timelineDispatcher = new TimelineCommandDispatcher(this.timelineManager, m => currentBundle.Append(m));
		}

		private void TcpDispatcher_NewClient(object sender, int e) {
			lock (syncRoot) {
				dumpClientTasks.Enqueue(e);
			}
		}

		private void PatchDeleted(object sender, AbstractPatch e)
		{
			UnregisterCommandFactory(e);
		}

		private void PatchAdded(object sender, AbstractPatch e)
		{
			RegisterCommandFactory(e);
		}

		private void RegisterCommandFactory(IPatch patch)
		{
			var cd = new PatchCommandDispatcher(patch);
			cd.NewCommand += NewCommand;
			cd.PatchAdded += PatchAdded;
			cd.PatchDeleted += PatchDeleted;
			commandFactories.Add(cd);
		}

		private void UnregisterCommandFactory(AbstractPatch patch)
		{
			var cd = commandFactories.Where(cf => cf.Patch == patch).FirstOrDefault();
			if (cd != null) {
				cd.NewCommand -= NewCommand;
				cd.PatchAdded -= PatchAdded;
				cd.PatchDeleted -= PatchDeleted;
				commandFactories.Remove(cd);
			}
		}

		private void NewCommand(object sender, OSCMessage e)
		{
			currentBundle.Append(e);
		}

		public void Flush()
		{
			lock (syncRoot) {
				var rootBundle = new OSCBundle();
				// All three dumps are built on every Flush, even when no client is waiting.
				ProjectDumpStateCollector.DumpPatch((AbstractPatch)mainGraph.RootPatch, msg => rootBundle.Append(msg));

				var autoBundle = new OSCBundle();
				ProjectDumpStateCollector.DumpPatch((AbstractPatch)mainGraph.AutomatonPatch, msg => autoBundle.Append(msg));

				var timelineBundle = new OSCBundle();
				
				TimelineDumpStateCollector.Dump(timelineManager, msg => timelineBundle.Append(msg));

				while (dumpClientTasks.Count > 0) {
					var task = dumpClientTasks.Dequeue();
					// Each waiting client gets three separate sends in a fixed order: root patch,
					// automaton patch, timeline.
					tcpDispatcher.SendTo(task, rootBundle.BinaryData);
					tcpDispatcher.SendTo(task, autoBundle.BinaryData);
					tcpDispatcher.SendTo(task, timelineBundle.BinaryData);
				}
			}

			if (currentBundle.Values.Count > 0) {
				// Records the message count of the broadcast bundle, so three queued changes give
				// 3; an empty bundle sends nothing and leaves the previous count.
				LastSendCount = currentBundle.Values.Count;
				tcpDispatcher.Dispatch(currentBundle.BinaryData);
				currentBundle = new OSCBundle();	
			}

			tcpDispatcher.RefreshConnected();
		}

		#region IDisposable implementation
		public void Dispose()
		{
			tcpDispatcher.Dispose();
		}
		#endregion
	}
}
