/*
 * Event arguments and a handler delegate that carry a single INode through GenericEventArgs.
 */
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);

    public class NodeEventArgs : GenericEventArgs<INode>
    {
        public NodeEventArgs(INode node) : base(node) { }
    }
}
