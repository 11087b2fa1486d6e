/*
 * Turns node moves and parameter value changes into OSC messages handed to the callback given at
 * construction. AttachNode subscribes to a node's Moved event and its container's parameter add
 * and remove events, and creates one ParameterChangedDispatcher per current parameter. Later
 * parameter additions and removals keep that dispatcher list in step. DetachNode undoes the move
 * subscription and disposes each parameter's dispatcher.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SeldaVik.API;
using static SeldaVik.Core.Commands.DTO.PatchDescriptorDTOs;
using SeldaVik.Core.Commands.Serializers;
using SeldaVik.Core.IO;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Serialization;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Commands.Network
{
	public class NodeParameterCommandFactory
	{
		private readonly Action<OSCMessage> createMessageAction;
		/// <summary>
		/// One entry per watched parameter; DetachParameter finds an entry by parameter reference.
		/// </summary>
		private List<ParameterChangedDispatcher> parameterChangedListeners = new List<ParameterChangedDispatcher>();
		/// <summary>
		/// Lets the container event handlers, which only see the container as sender, map back to
		/// the owning node; a detached node is removed here, so later events from its container are
		/// ignored.
		/// </summary>
		private List<Node> nodes = new List<Node>();

		public NodeParameterCommandFactory(Action<OSCMessage> createMessageAction)
		{
			this.createMessageAction = createMessageAction;
		}

		public void AttachNode(Node node)
		{
			node.Moved += OnNodeMoved;
			node.NodeContainer.ParameterAdded += NodeContainer_ParameterAdded;
			node.NodeContainer.ParameterRemoved += NodeContainer_ParameterRemoved;
			// ToList snapshots the parameters before each one is attached.
			node.NodeContainer.Parameters.ToList().ForEach(np => AttachParameter(node, np));
			nodes.Add(node);
		}

		private Node FindNodeFromContainer(INodeContainer c)
		{
			for (int i = 0; i < nodes.Count; i++) {
				if (nodes[i].NodeContainer == c)
					return nodes[i];
			}
			return null;
		}

		private void NodeContainer_ParameterAdded(object sender, INodeParameter e)
		{
			var container = (INodeContainer)sender;
			var node = FindNodeFromContainer(container);
			if (node != null) {
				AttachParameter(node, e);
			}
		}

		private void NodeContainer_ParameterRemoved(object sender, INodeParameter e)
		{
			var container = (INodeContainer)sender;
			var node = FindNodeFromContainer(container);
			if (node != null) {
				DetachParameter(node, e);
			}
		}

		private void AttachParameter(Node n, INodeParameter p)
		{
			var cl = new ParameterChangedDispatcher(n, p, createMessageAction);
			parameterChangedListeners.Add(cl);
		}

		private void DetachParameter(Node n, INodeParameter p)
		{
			// First throws InvalidOperationException when no dispatcher exists for this parameter,
			// so the parameter must have been attached earlier.
			var cl = parameterChangedListeners.Where(pc => pc.Parameter == p).First();
			cl.Dispose();
			parameterChangedListeners.Remove(cl);
		}

		private void OnNodeMoved(object sender, EventArgs e)
		{
			var node = (Node)sender;
			var transfer = new MoveNode() {
				PatchId = node.ParentPatch.Id,
				NodeId = node.Id,
				X = (int)node.PositionX,
				Y = (int)node.PositionY
			};
			createMessageAction(PatchDTOSerializers.SerializeToOSC(transfer));
		}

		public void DetachNode(Node node)
		{
			node.Moved -= OnNodeMoved;
			node.NodeContainer.Parameters.ToList().ForEach(np => DetachParameter(node, np));
			nodes.Remove(node);
		}
	}
}
