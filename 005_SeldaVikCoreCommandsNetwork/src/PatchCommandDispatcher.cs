/*
 * Translates edits to one patch into OSC messages raised through the NewCommand event. A
 * DelegatePatchModelListener routes node and link additions and removals into the handlers here,
 * and a NodeParameterCommandFactory adds move and parameter messages for attached nodes. Nodes
 * whose instance type carries LocalOnlyAttribute are not announced on creation and are not tracked
 * for moves or parameters. When a child patch node is added or removed, PatchAdded or PatchDeleted
 * lets the owner create or drop a dispatcher for that child.
 */
using System;
using System.Linq;
using static SeldaVik.Core.Commands.DTO.PatchDescriptorDTOs;
using SeldaVik.Core.Commands.Serializers;
using SeldaVik.Core.IO;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Serialization;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Commands.Network
{
	public class PatchCommandDispatcher : IDisposable
	{
		private readonly IPatch patch;
		private readonly DelegatePatchModelListener patchListener;
		private NodeParameterCommandFactory nodeParameterFactory;

		public event EventHandler<OSCMessage> NewCommand;

		public event EventHandler<AbstractPatch> PatchAdded;

		public event EventHandler<AbstractPatch> PatchDeleted;

		public IPatch Patch { get { return patch; } }

		public PatchCommandDispatcher(IPatch patch)
		{
			this.patch = patch;
			patchListener = new DelegatePatchModelListener(patch, NodeAdded, NodeRemoved, LinkAdded, LinkRemoved);
			// Factory messages go through RaiseOSCCommand, so they share the NewCommand event with
			// this class's own messages.
			nodeParameterFactory = new NodeParameterCommandFactory(m => RaiseOSCCommand(m));
		}
	
		#region IDisposable implementation
		public void Dispose()
		{
			patchListener.Dispose();
		}
		#endregion

		public void NodeAdded(SourcedEventArgs<INode> eventArgs)
		{
			var node = (Node)eventArgs.Data;
			// Passing false checks only attributes declared on the exact instance type, not
			// inherited ones.
			if (node.NodeInstance.GetType().GetCustomAttributes(typeof(LocalOnlyAttribute), false).Length == 0) {
				// Type arguments are sent as full name plus assembly name, for example
				// "System.Single, mscorlib"; positions are truncated toward zero, so 12.7 becomes
				// 12 and -3.9 becomes -3.
				var transfer = new CreateNode() {
					NodeId = node.Id,
					PatchId = node.ParentPatch.Id,
					SystemName = node.Metadata.SystemName,
					X = (int)node.PositionX,
					Y = (int)node.PositionY,
					TypeArguments = node.CreationArguments.TypeArguments.Select(t => t.FullName + ", " + t.Assembly.GetName().Name).ToArray(),
					OtherArguments = node.CreationArguments.CreationArguments.ToArray()
				};
				RaiseOSCCommand(PatchDTOSerializers.SerializeToOSC(transfer));
				nodeParameterFactory.AttachNode(node);
				if (node.IsPatch) {
					if (PatchAdded != null) {
						PatchAdded(this, (AbstractPatch)node.AsPatch.Patch);
					}
				}
				if (node.IsScript()) {
					// Later script code edits are reported through AsScript_OnCodeChanged.
					node.AsScript().OnCodeChanged += AsScript_OnCodeChanged;
				}
			}
		}

		private void AsScript_OnCodeChanged(object sender, EventArgs e)
		{
			// The sender is the script's node instance, so the node is found by matching
			// NodeInstance among this patch's nodes; with no match nothing is sent.
			var node = (Node)patch.Nodes.Where(no => ((Node)no).NodeInstance == sender).FirstOrDefault();
			if (node != null) {
				var transfer = new SetScript() {
					PatchId = node.ParentPatch.Id,
					NodeId = node.Id,
					Script = node.AsScript().Code
				};
				RaiseOSCCommand(PatchDTOSerializers.SerializeToOSC(transfer));
			}
		}

		public void NodeRemoved(SourcedEventArgs<INode> eventArgs)
		{
			var node = (Node)eventArgs.Data;

			if (node.NodeInstance.GetType().GetCustomAttributes(typeof(LocalOnlyAttribute), false).Length == 0) {
				nodeParameterFactory.DetachNode(node);
			}
			var transfer = new DeleteNode() {
				NodeId = node.Id,
				PatchId = patch.Id
			};
			RaiseOSCCommand(PatchDTOSerializers.SerializeToOSC(transfer));
			if (node.IsPatch) {
				if (PatchDeleted != null) {
			   		PatchDeleted(this, (AbstractPatch)node.AsPatch.Patch);
				}
			}
		}

		public void LinkAdded(SourcedEventArgs<ILink> eventArgs)
		{
			var link = eventArgs.Data;
			// Id 1 and pin 1 name the sink side, id 2 and pin 2 the source side; LinkRemoved uses
			// the same layout.
			var transfer = new CreateLink() {
				PatchId = link.Sink.ParentNode.ParentPatch.Id,
				NodeId1 = link.Sink.ParentNode.Id,
				NodeId2 = link.Source.ParentNode.Id,
				Pin1 = link.Sink.Name,
				Pin2 = link.Source.Name
			};
			RaiseOSCCommand(PatchDTOSerializers.SerializeToOSC(transfer));
		}

		public void LinkRemoved(SourcedEventArgs<ILink> eventArgs)
		{
			var link = eventArgs.Data;
			var transfer = new DeleteLink() {
				PatchId = link.Sink.ParentNode.ParentPatch.Id,
				NodeId1 = link.Sink.ParentNode.Id,
				NodeId2 = link.Source.ParentNode.Id,
				Pin1 = link.Sink.Name,
				Pin2 = link.Source.Name
			};
			RaiseOSCCommand(PatchDTOSerializers.SerializeToOSC(transfer));
		}

		private void RaiseOSCCommand(OSCMessage message)
		{
			if (NewCommand != null) {
				NewCommand(this, message);
			}
		}
	}
}
