using System;
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph.Listeners
{
    /// <summary>
    /// Relays the node added and removed events of one patch.
    /// </summary>
    public class PatchEventListener
    {
        public event EventHandler<SourcedEventArgs<INode>> OnNodeAdded;
        public event EventHandler<SourcedEventArgs<INode>> OnNodeRemoved;

        public PatchEventListener(IPatch patch)
        {
            patch.NodeAdded += (sender, e) => OnNodeAdded?.Invoke(this, e);
            patch.NodeRemoved += (sender, e) => OnNodeRemoved?.Invoke(this, e);
        }
    }
}
