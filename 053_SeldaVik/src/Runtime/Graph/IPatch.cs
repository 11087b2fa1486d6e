using System;
using System.Collections.Generic;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A graph of nodes and the links between them. Subpatches are separate IPatch instances.
    /// </summary>
    public interface IPatch
    {
        Guid Id { get; }

        /// <summary>
        /// The patch holding the node this patch belongs to; null for the root patch.
        /// </summary>
        IPatch ParentPatch { get; }


        /// <summary>
        /// Return a list of all nodes in this patch.
        /// </summary>
        IReadOnlyList<INode> Nodes { get; }

        /// <summary>
        /// Return a list of all links within this patch.
        /// </summary>
        IReadOnlyList<ILink> Links { get; }

        /// <summary>
        /// Events carry the source object of the change, like IPatchListener.
        /// </summary>
        event EventHandler<SourcedEventArgs<INode>> NodeAdded;
        event EventHandler<SourcedEventArgs<INode>> NodeRemoved;

        event EventHandler<SourcedEventArgs<ILink>> LinkAdded;
        event EventHandler<SourcedEventArgs<ILink>> LinkRemoved;

        /// <summary>
        /// Alternative to the events for observers that want all four changes in one object.
        /// </summary>
        void RegisterListener(IPatchListener listener);
        void UnregisterListener(IPatchListener listener);

        bool IsExposed(INodeParameter nodeParameter);

        void ExposeParameter(INode node, INodeParameter rp);
    }
}
