/*
 * Watches one patch for added and removed nodes and, when such a node is itself a patch, passes
 * its inner patch to the attach or detach callback. Other nodes are ignored. Dispose unsubscribes
 * both handlers, after which no callbacks fire for this patch.
 */
using System;
using SeldaVik.Core.IO;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Serialization;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.Commands.Serialization;
using static SeldaVik.Core.Commands.DTO.PatchDescriptorDTOs;

namespace SeldaVik.Core.Commands.Network
{
	public class PatchCommandTargetProcessor : IDisposable
	{
		private Action<IPatch> attachPatchAction;
		private Action<IPatch> detachPatchAction;
		private readonly IPatch patch;

		public IPatch Patch { get { return patch; } }
		
		public PatchCommandTargetProcessor(IPatch patch, Action<IPatch> attachPatchAction, Action<IPatch> detachPatchAction)
		{
			this.attachPatchAction = attachPatchAction;
			this.detachPatchAction = detachPatchAction;
			this.patch = patch;
			this.patch.NodeAdded += Patch_NodeAdded;
			this.patch.NodeRemoved += Patch_NodeRemoved;
		}

		private void Patch_NodeRemoved(object sender, SourcedEventArgs<INode> e) {
			var node = (Node)e.Data;
			if (node.IsPatch) {
				// The inner patch, not the node, is passed, so the callback sees the same object
				// that was attached.
				detachPatchAction((AbstractPatch)node.AsPatch.Patch);
			}
		}

		private void Patch_NodeAdded(object sender, SourcedEventArgs<INode> e)
		{
			var node = (Node)e.Data;
			if (node.IsPatch) {
				attachPatchAction((AbstractPatch)node.AsPatch.Patch);
			}
		}

		public void Dispose()
		{
			patch.NodeAdded -= Patch_NodeAdded;
			patch.NodeRemoved -= Patch_NodeRemoved;
		}
	}
}
