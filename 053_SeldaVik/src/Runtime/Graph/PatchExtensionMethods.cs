using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Runtime.Graph
{
    public static class PatchExtensionMethods
    {
        /// <summary>
        /// Search for the node with the given unique ID
        /// </summary>
        /// <param name="patch"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static INode FindNode(this IPatch patch, Guid uid)
        {
            // Returns the first node with the Id, or null. Only this patch is searched, not nested
            // patches.
            for (int i = 0; i < patch.Nodes.Count; i++)
            {
                if (patch.Nodes[i].Id == uid)
                {
                    return patch.Nodes[i];
                }
            }

            return null;
        }

        /// <summary>
        ///     Search for all links attached to the given INode
        /// </summary>
        /// <param name="patch"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public static IEnumerable<ILink> FindLinks(this IPatch patch, INode node)
        {
            // Evaluated lazily, so the result reflects Links at the time it is enumerated.
            return patch.Links.Where(l => l.Sink.ParentNode == node || l.Source.ParentNode == node);
        }

        /// <summary>
        ///     Given a patch and an instance of a IPin, return all links that directly reference the IPin.
        /// </summary>
        /// <param name="patch"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        public static IEnumerable<ILink> FindAllLinks(this IPatch patch, IPin pin)
        {
            // Materialised into a list, so callers can remove links while iterating.
            return patch.Links.Where(l => l.Contains(pin)).ToList();
        }

        /// <summary>
        /// Search for the matching Link instance
        /// </summary>
        /// <param name="patch"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static ILink FindLink(this IPatch patch, IPin p1, IPin p2)
        {
            // The pin order does not matter; either pin may be the sink.
            for (int i = 0; i < patch.Links.Count; i++)
            {
                var link = patch.Links[i];

                if (link.Sink == p1 && link.Source == p2)
                {
                    return link;
                }
                else if (link.Sink == p2 && link.Source == p1)
                {
                    return link;
                }
            }

            return null;
        }

        /// <summary>
        /// Search this patch and every nested patch for the node with the given unique ID.
        /// </summary>
        public static INode FindNodeRecursive(this IPatch patch, Guid uid)
        {
            var node = patch.FindNode(uid);
            for (int i = 0; node == null && i < patch.Nodes.Count; i++)
            {
                if (patch.Nodes[i].IsPatch())
                {
                    node = patch.Nodes[i].AsPatch().Patch.FindNodeRecursive(uid);
                }
            }

            return node;
        }

        /// <summary>
        /// Search this patch and every nested patch for the node holding the patch with the given
        /// ID (a nested patch takes the id of its node).
        /// </summary>
        public static INode FindPatchRecursive(this IPatch patch, Guid patchId)
        {
            for (int i = 0; i < patch.Nodes.Count; i++)
            {
                var node = patch.Nodes[i];
                if (node.IsPatch())
                {
                    var inner = node.AsPatch().Patch;
                    if (inner.Id == patchId) return node;

                    var found = inner.FindPatchRecursive(patchId);
                    if (found != null) return found;
                }
            }

            return null;
        }
    }
}
