/*
 * Turns decoded OSC argument lists into deferred edits on a patch graph. Each method reads its
 * descriptor from the OffsetObjectArray straight away. It then returns a RuntimeCommand bound to
 * the descriptor's PatchId. That command's callback receives the AbstractPatch, finds the needed
 * nodes, pins, links or parameters, applies the edit with CommandSource.Network, and returns a
 * success or error result. Only AddNode is an instance method, because it needs the injected node
 * lister to resolve metadata by system name. Seven of the key constants are the OSC addresses
 * under which OSCBaseCommandDictionaryFactory registers these methods.
 */
using System;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands.Common;
using SeldaVik.Core.Commands.DTO;
using SeldaVik.Core.Commands.Serializers;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Serialization;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Commands.Graph
{
    public class GraphCommands
    {
        /// <summary>
        /// Catalogue of node metadata. AddNode uses it to turn a system name into INodeMetadata.
        /// </summary>
        private IGlobalNodeLister globalNodeLister;

        public GraphCommands(IGlobalNodeLister globalNodeLister)
        {
            // Rejecting null here makes a missing lister fail when the object is built, not inside
            // a queued AddNode command.
            if(globalNodeLister == null) throw new ArgumentNullException(nameof(globalNodeLister));
            this.globalNodeLister = globalNodeLister;
        }

        public const string CreateNodeCommandKey = "/addnode";
        public const string DeleteNodeCommandKey = "/deletenode";
        public const string CreateLinkCommandKey = "/addlink";
        public const string DeleteLinkCommandKey = "/deletelink";
        public const string SetParameterCommandKey = "/setparameter";
        public const string SetScriptCommandKey = "/setscript";
        public const string MoveNodeCommandKey = "/movenode";
        public const string ExposeParameterCommandKey = "/exposeparameter";
        public const string UnexposeParameterCommandKey = "/unexposeparameter";
        
        

        /// <summary>
        /// creates a node in the patch given its system name and position
        /// </summary>
        public IRuntimeCommand AddNode(OffsetObjectArray objectData)
        {
            // The descriptor is read when the command is built, so a malformed argument list fails
            // here. Only the lambda below runs against the patch.
            var dto = objectData.CreateNodeDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {

                var nodeArguments = new NodeCreationArgs(dto.SystemName,dto.X,dto.Y,dto.NodeId);

                // Type.GetType returns null for a name it cannot resolve, so entries can be null.
                // An empty TypeArguments gives an empty array.
                var types = dto.TypeArguments.Select(st => Type.GetType(st)).ToArray();
                INodeMetadata metadata;
                var found = globalNodeLister.TryFindBySystemName(dto.SystemName, out metadata);

                // Null metadata means the system name is unknown. That yields an error such as
                // "Foo : was not found" and leaves the patch untouched.
                if (metadata != null)
                {
                    var creationArguments = new NodeInstanceCreationArguments(metadata, types, dto.OtherArguments);


                    // Sends the layout arguments (name, position, id) and the instance arguments
                    // (metadata, resolved types, extra strings) to the patch together, with
                    // Network as the source.
                    patch.CreateNode(CommandSource.Network,nodeArguments, creationArguments);
                    return RuntimeCommandResult.SuccessResult;

                }

                return RuntimeCommandResult.ErrorResult(dto.SystemName + " : was not found");
            });
        }

        /// <summary>
        /// deletes a node given its id
        /// </summary>
        public static IRuntimeCommand DeleteNode(OffsetObjectArray objectData)
        {

            var dto = objectData.DeleteNodeDescriptor();
            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                // The only failure case is a node id that is not in this patch. The error text
                // includes that Guid.
                var node = patch.FindNode(dto.NodeId);
                if (node != null)
                {
                    patch.RemoveNode(CommandSource.Network,node);
                    return RuntimeCommandResult.SuccessResult;
                }

                return RuntimeCommandResult.ErrorResult($"Remove Node :{dto.NodeId} not found");

            });
        }

        /// <summary>
        /// adds a link between two nodes given their ids and the two pins
        /// </summary>
        public static IRuntimeCommand AddLink(OffsetObjectArray objectData)
        {
            var dto = objectData.CreateLinkDescriptor();
            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                var node1 = patch.FindNode(dto.NodeId1);
                var node2 = patch.FindNode(dto.NodeId2);

                if (node1 != null && node2 != null)
                {
                    // Pin1 is looked up on the first node and Pin2 on the second, so the order of
                    // the pair decides which end of the link is which.
                    var pin1 = node1.FindPin(dto.Pin1);
                    var pin2 = node2.FindPin(dto.Pin2);
                    patch.AddLink(CommandSource.Network,pin1, pin2);
                    return RuntimeCommandResult.SuccessResult;
                }

                return RuntimeCommandResult.ErrorResult("Add link Error");
            });
        }

        /// <summary>
        /// deletes the link between two nodes given their ids and pins
        /// </summary>
        public static IRuntimeCommand DeleteLink(OffsetObjectArray objectData)
        {
            var dto = objectData.DeleteLinkDescriptor();
            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                var node1 = patch.FindNode(dto.NodeId1);
                var node2 = patch.FindNode(dto.NodeId2);
                if (node1 != null && node2 != null)
                {
                    var pin1 = node1.FindPin(dto.Pin1);
                    var pin2 = node2.FindPin(dto.Pin2);
                    // Both nodes must exist before the link lookup. A missing node and a missing
                    // link give different error texts, so the two failures can be told apart.
                    var link = patch.FindLink(pin1, pin2);
                    if (link != null)
                    {
                        patch.RemoveLink(CommandSource.Network, link);
                        return RuntimeCommandResult.SuccessResult;
                    }

                    return RuntimeCommandResult.ErrorResult("Remove link Error, could not connect");
                }

                return RuntimeCommandResult.ErrorResult("Remove link Error, node not found");
            });
        }

        public static IRuntimeCommand MoveNode(OffsetObjectArray objectData)
        {
            var dto = objectData.MoveNodeDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                // The cast to Node gives access to SetPosition. A null from FindNode stays null
                // through the cast and falls through to the error.
                var node = (Node)patch.FindNode(dto.NodeId);
                if (node != null)
                {
                    node.SetPosition(CommandSource.Network, dto.X, dto.Y);
                    return RuntimeCommandResult.SuccessResult;
                }


                return RuntimeCommandResult.ErrorResult("Move node error, node not found");

            });
        }

        public static IRuntimeCommand SetParameter(OffsetObjectArray objectData)
        {
            var dto = objectData.SetParameterDescriptor();
            return new RuntimeCommand<AbstractPatch>(dto.PatchId,patch =>
            {
                // The cast to Node gives access to FindParameter. As in MoveNode, a missing node
                // stays null and reaches the last error.
                var node = (Node)patch.FindNode(dto.NodeId);
                if (node != null)
                {
                    var parameter = node.FindParameter(dto.ParameterName);

                    if (parameter != null)
                    {
                        // The value arrives as text and the parameter converts it itself. A
                        // missing parameter and a missing node produce different errors.
                        parameter.SetValueAsString(dto.ParameterData);

                        return RuntimeCommandResult.SuccessResult;
                    }
                    return RuntimeCommandResult.ErrorResult("Set parameter error, parameter not found");
                }


                return RuntimeCommandResult.ErrorResult("Set parameter error, node not found");
            });
        }

        public static IRuntimeCommand SetScript(OffsetObjectArray objectData)
        {
            var dto = objectData.SetScriptDescriptor();

            return new RuntimeCommand<AbstractPatch>(dto.PatchId, patch =>
            {
                var node = patch.FindNode(dto.NodeId);
                // The pattern match fails both when the node is missing and when its instance does
                // not implement IScriptContent. Both cases return the same error.
                if (node != null && node.NodeInstance is IScriptContent content)
                {
                    content.Code = dto.Script;
                    return RuntimeCommandResult.SuccessResult;
                }
                return RuntimeCommandResult.ErrorResult("Set script error, node not found");
            });
        }

    }
}
