/*
 * Forwards each value change of one node parameter as a SetParameter OSC message through a send
 * callback. The constructor subscribes to ValueChanged and Dispose unsubscribes, so messages for
 * this parameter keep flowing until Dispose is called.
 */
using System;
using SeldaVik.API;
using static SeldaVik.Core.Commands.DTO.PatchDescriptorDTOs;
using SeldaVik.Core.Commands.Serializers;
using SeldaVik.Core.IO;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Commands.Network
{
	public class ParameterChangedDispatcher : IDisposable
	{
		private readonly Node node;
		private readonly INodeParameter nodeParameter;
		private readonly Action<OSCMessage> sendAction;

		public INodeParameter Parameter { get { return nodeParameter; } }

		public ParameterChangedDispatcher(Node node, INodeParameter parameter, Action<OSCMessage> sendAction)
		{
			this.node = node;
			this.nodeParameter = parameter;
			this.sendAction = sendAction;
			parameter.ValueChanged += Parameter_ValueChanged;
		}

		public void Dispose()
		{
			nodeParameter.ValueChanged -= Parameter_ValueChanged;
		}

		private void Parameter_ValueChanged(object sender, EventArgs e)
		{
			// Patch id, node id and persisted value are read at the moment of the change, not at
			// construction.
			var transfer = new SetParameter() {
				PatchId = node.ParentPatch.Id,
				NodeId = node.Id,
				ParameterName = nodeParameter.Name,
				ParameterData = nodeParameter.Persist
			};
			sendAction(PatchDTOSerializers.SerializeToOSC(transfer));
		}
	}
}
