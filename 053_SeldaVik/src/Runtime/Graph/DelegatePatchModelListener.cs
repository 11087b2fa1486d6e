/*
 * Forwards a patch's node and link add and remove events to delegates supplied by the caller. Only
 * the events with a non-null delegate are subscribed, so a handler never invokes a null delegate.
 * Because the delegates are readonly, Dispose removes exactly that same set of handlers. A null
 * patch throws ArgumentNullException.
 */
using SeldaVik.Core;
using System;
using System.Linq.Expressions;

namespace SeldaVik.Runtime.Graph
{
    public class DelegatePatchModelListener : IDisposable
    {
        readonly IPatch patch;
        readonly Action<SourcedEventArgs<INode>> createNodeAction;
        readonly Action<SourcedEventArgs<INode>> deleteNodeAction;
        readonly Action<SourcedEventArgs<ILink>> createLinkAction;
        readonly Action<SourcedEventArgs<ILink>> deleteLinkAction;

        public DelegatePatchModelListener(IPatch patch, Action<SourcedEventArgs<INode>> createNodeAction, Action<SourcedEventArgs<INode>> deleteNodeAction, Action<SourcedEventArgs<ILink>> createLinkAction, Action<SourcedEventArgs<ILink>> deleteLinkAction)
        {
            if (patch == null) throw new ArgumentNullException("patch");
         
            this.patch = patch;
            this.createLinkAction = createLinkAction;
            this.createNodeAction = createNodeAction;
            this.deleteLinkAction = deleteLinkAction;
            this.deleteNodeAction = deleteNodeAction;

            if (this.createLinkAction != null) patch.LinkAdded += LinkAdded;
            if (this.createNodeAction != null) patch.NodeAdded += NodeAdded;
            if (this.deleteLinkAction != null) patch.LinkRemoved += LinkRemoved;
            if (this.deleteNodeAction != null) patch.NodeRemoved += NodeRemoved;


        }

        /// <summary>
        /// Until this is called, the patch holds this listener through its event handlers, which
        /// keeps the listener and its delegates alive.
        /// </summary>
        public void Dispose()
        {
            if (createLinkAction != null) patch.LinkAdded -= LinkAdded;
            if (createNodeAction != null) patch.NodeAdded -= NodeAdded;
            if (deleteLinkAction != null) patch.LinkRemoved -= LinkRemoved;
            if (deleteNodeAction != null) patch.NodeRemoved -= NodeRemoved;


        }

        void LinkAdded(object sender, SourcedEventArgs<ILink> e)
        {
            createLinkAction(e);
        }
        void NodeAdded(object sender, SourcedEventArgs<INode> e)
        {
            createNodeAction(e);
        }
        void LinkRemoved(object sender, SourcedEventArgs<ILink> e)
        {

            deleteLinkAction(e);
        }
        void NodeRemoved(object sender, SourcedEventArgs<INode> e)
        {

            deleteNodeAction(e);
        }


    }
}
