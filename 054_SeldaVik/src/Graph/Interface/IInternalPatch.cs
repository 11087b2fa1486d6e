using System;
using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public interface IInternalPatch : IPatch
    {
        /// <summary>
        /// Container holding this patch's nodes.
        /// </summary>
        INodeContainer ParentContainer { get; }
        void SetUid(Guid uid);

        bool ShowPinNames { get; }
        /// <summary>
        /// Clear the patch graph completely.
        /// </summary>
        void ClearPatch();

        /// <summary>
        /// Find an invalid Node and returns its raw instance for query.
        /// </summary>
        /// <param name="uid"></param>
        INode FindInvalidNode(Guid uid);

        /// <summary>
        /// Builds an already created node from instance arguments, where CreateNode also makes the
        /// node itself.
        /// </summary>
        void ConstructNode(object commandSource, INode n, NodeInstanceCreationArguments args);
        INode CreateNode(object commandSource, NodeCreationArgs creationArgs, NodeInstanceCreationArguments instanceArguments);
       /// <summary>
       /// commandSource names who started the change, so listeners can tell edits apart.
       /// </summary>
       void RemoveNode(object commandSource, INode node);

        ILink AddLink(object commandSource, IPin p1, IPin p2);
        void RemoveLink(object commandSource, ILink link);

        /// <summary>
        /// Records links and nodes that could not be restored so they are kept track of instead of
        /// lost.
        /// </summary>
        void AddInvalidLink(InvalidLink invalidLink);
        void AddInvalidNode(InvalidNode invalidNode);

        void Initialize(IFlareContext context);
    }

}
