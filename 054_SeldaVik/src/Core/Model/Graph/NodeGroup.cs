/*
 * Nodes grouped together, copied from the initial sequence. AbstractPatch removes nodes from a
 * group and may discard the group once fewer than two remain.
 */
using SeldaVik.Runtime.Graph;
using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.Core.Model.Graph
{
    public class NodeGroup
    {
        private List<INode> nodes = new List<INode>();

        public NodeGroup(IEnumerable<INode> initial)
        {
            nodes.AddRange(initial);
        }

        public IReadOnlyList<INode> Nodes { get { return nodes; } }

        public void RemoveNode(INode node)
        {
            nodes.Remove(node);
        }
    }
}
