/*
 * Bridges graph changes to presentation: node-added and node-removed events from the project's
 * patch listener attach or detach each node instance that implements IPresentable, and Present
 * forwards to the shared presentation service.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Presentation;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Application
{
    public class ApplicationPresenter : IDisposable
    {
        private readonly ProjectPatchEventListener eventListener;
        private readonly PresentationService presentationService;

        public ApplicationPresenter(PresentationService presentationService, ProjectPatchEventListener eventListener)
        {
            this.presentationService = presentationService;
            this.eventListener = eventListener;
            // Handlers are subscribed for this object's lifetime; Dispose must be called to remove
            // both, or the listener keeps referencing and calling this presenter.
            this.eventListener.OnNodeAdded += EventListener_OnNodeAdded;
            this.eventListener.OnNodeRemoved += EventListener_OnNodeRemoved;
        }

        public void Present()
        {
            this.presentationService.Present();
        }

        private void EventListener_OnNodeRemoved(object sender, SourcedEventArgs<INode> e)
        {
            // Nodes whose instance is not IPresentable are ignored on both add and remove.
            if (e.Data.NodeInstance is IPresentable)
                this.presentationService.Detach((IPresentable)e.Data.NodeInstance);
        }

        private void EventListener_OnNodeAdded(object sender, SourcedEventArgs<INode> e)
        {
            if (e.Data.NodeInstance is IPresentable)
                this.presentationService.Attach((IPresentable)e.Data.NodeInstance);
        }

        public void Dispose()
        {
            eventListener.OnNodeAdded -= EventListener_OnNodeAdded;
            eventListener.OnNodeRemoved -= EventListener_OnNodeRemoved;
        }
    }
}
