/*
 * Applies patch and timeline commands received over TCP to the local graph. The constructor
 * registers the root patch, the automaton patch and the timeliner as command targets, and each
 * attached patch gets a PatchCommandTargetProcessor that attaches and detaches child patches as
 * they appear and disappear. Connect opens the TCP receiver; incoming packets are unpacked and
 * queued in the dispatcher, and are executed only when Flush is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands.Serialization;
using SeldaVik.Core.IO;
using SeldaVik.Core.Network;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Core.Model.Graph;

namespace SeldaVik.Core.Commands.Network
{
	public class PatchCommandReceiver
	{
		private readonly TimelineManagerBase timeliner;
		private readonly MainGraph mainGraph;
		private readonly OSCCommandProcessor commandProcessor;
		private readonly RuntimeCommandDispatcher commandDispatcher;
		private TcpClientReceiver tcpReceiver;
		private List<PatchCommandTargetProcessor> commandTargetProcessors = new List<PatchCommandTargetProcessor>();
		private List<CommandBundle> bundles = new List<CommandBundle>();

		public PatchCommandReceiver(MainGraph mainGraph, TimelineManagerBase timeliner, OSCCommandProcessor commandProcessor, RuntimeCommandDispatcher commandDispatcher)
		{
			this.timeliner = timeliner;
			this.mainGraph = mainGraph;
			this.commandProcessor = commandProcessor;
			this.commandDispatcher = commandDispatcher;
			Attach(mainGraph.RootPatch);
			Attach(mainGraph.AutomatonPatch);
			this.commandDispatcher.AttachCommandTarget(TimelineManagerBase.TargetId, this.timeliner);
		}

		void Attach(IPatch patch)
		{
			commandDispatcher.AttachCommandTarget(patch.Id, patch);
			// The callbacks make attachment recursive: a child patch added under this patch is
			// registered and watched in turn.
			commandTargetProcessors.Add(new PatchCommandTargetProcessor(patch, p => Attach(p), p => Detach((AbstractPatch)p)));
		}

		void Detach(AbstractPatch patch)
		{
			var pp = commandTargetProcessors.Where(cp => cp.Patch == patch).FirstOrDefault();
			pp.Dispose();
			commandTargetProcessors.Remove(pp);
			commandDispatcher.DetachCommandTarget(patch.Id);
		}

		public void Connect(string ip, int port)
		{
			tcpReceiver = new TcpClientReceiver(IPAddress.Parse(ip), port);
			tcpReceiver.DataReceived += DataReceived;
			tcpReceiver.Connect();
		}

		private void DataReceived(object sender, GrowableArray<byte> e)
		{
			// Any exception from unpacking or bundle building is swallowed, so that packet's
			// commands are simply not queued.
			try {
				// Only the first Length bytes of the growable buffer hold received data.
				var osc = OSCPacket.Unpack(e.Data, e.Length);
				var bundle = commandProcessor.GetBundle(osc);
				commandDispatcher.AppendBundle(bundle);
			}
			catch { }
		}

		public void Flush()
		{
			commandDispatcher.ExecuteCommands();
		}
	}
}
