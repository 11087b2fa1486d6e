/*
 * Extension helpers over a patch's node list. One returns the first top-level node instance that
 * passes IsCastable for T, in list order, or default(T) if none does. The other visits every node,
 * nested patches included.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Runtime.Graph.Model
{
    public static class PatchExtensionMethods
    {
        /// <summary>
        /// Note, this method searches top-level nodes only
        /// </summary>
        public static T FindFirstOfType<T>(this IPatch patch)
        {
            for (int i = 0; i < patch.Nodes.Count; i++)
            {
                var node = patch.Nodes[i];
                if (typeof(T).IsCastable(node.NodeInstance.GetType()))
                    return (T)node.NodeInstance;
            }

            return default(T);
        }
        /// <summary>
        /// Depth first, each node before the nodes inside it: for A (a patch holding B) followed by
        /// C, the order is A, B, C. Each node must be a Core Node, or the cast throws.
        /// </summary>
        public static void Traverse(this IPatch patch, Action<INode> nodeAction)
        {
            for (int i = 0; i < patch.Nodes.Count; i++)
            {
                var node = patch.Nodes[i];
                nodeAction(node);
                var n = (SeldaVik.Core.Model.Graph.Node)node;
                if (n.IsPatch)
                {
                    Traverse(n.AsPatch.Patch, nodeAction);
                }
            }
        }
    }
}
