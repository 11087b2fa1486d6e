/*
 * Emits the full state of a patch as OSC messages, recursing into child patches. For each node not
 * marked with LocalOnlyAttribute it sends CreateNode, then SetScript for script nodes, then one
 * SetParameter per parameter, then the child patch's whole dump. After all nodes it sends one
 * CreateLink per link in the patch.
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
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Core.Commands.Network
{
	public static class ProjectDumpStateCollector
	{
		public static void DumpPatch(AbstractPatch patch, Action<OSCMessage> dispatchMessageAction) {
			
			for (int i = 0; i < patch.Nodes.Count; i++) {
				var node = patch.NodeList[i];
				if (node.NodeInstance.GetType().GetCustomAttributes(typeof(LocalOnlyAttribute), false).Length == 0) {
					var cn = new CreateNode() {
						NodeId = node.Id,
						PatchId = node.ParentPatch.Id,
						SystemName = node.Metadata.SystemName,
						X = (int)node.PositionX,
						Y = (int)node.PositionY,
						TypeArguments = node.CreationArguments.TypeArguments.Select(t => t.FullName + ", " + t.Assembly.GetName().Name).ToArray(),
						OtherArguments = node.CreationArguments.CreationArguments.ToArray()
					};
					dispatchMessageAction(PatchDTOSerializers.SerializeToOSC(cn));
					if (node.IsScript()) {
						var ss = new SetScript() {
							PatchId = node.ParentPatch.Id,
							NodeId = node.Id,
							Script = node.AsScript().Code
						};
						dispatchMessageAction(PatchDTOSerializers.SerializeToOSC(ss));
					}
					foreach (var param in node.NodeContainer.Parameters) {
						var sp = new SetParameter() {
							PatchId = node.ParentPatch.Id,
							NodeId = node.Id,
							ParameterName = param.Name,
							ParameterData = param.Persist
						};
						dispatchMessageAction(PatchDTOSerializers.SerializeToOSC(sp));
					}

					// Recursion runs right after the child patch node's own messages, so a child's
					// contents follow its creation message.
					if (node.IsPatch) {
						DumpPatch((AbstractPatch)node.AsPatch.Patch, dispatchMessageAction);
					}
				}
			}

			// Links come after all node messages of this patch and its nested patches; each
			// carries the sink's patch id, with the sink in slot 1 and the source in slot 2.
			for (int i = 0; i < patch.Links.Count; i++) {
				var link = patch.Links[i];
				var cl = new CreateLink() {
					PatchId = link.Sink.ParentNode.ParentPatch.Id,
					NodeId1 = link.Sink.ParentNode.Id,
					NodeId2 = link.Source.ParentNode.Id,
					Pin1 = link.Sink.Name,
					Pin2 = link.Source.Name
				};
				dispatchMessageAction(PatchDTOSerializers.SerializeToOSC(cl));
			}
		}

	}
}
