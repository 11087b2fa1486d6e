/*
 * Builds the chain of patches containing a node, outermost first, each item holding the patch id
 * and a getter that reads the title when called.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Core.Application
{
    public static class PatchHierarchyHelper
    {
        public static HierarchyItem[] BuildHierarchy(this Project project,INode node)
        {
            var items = new System.Collections.Generic.List<HierarchyItem>();

            var patch = node.ParentPatch;

            while (patch != null)
            {
                var patchid = patch.Id;

                // Each ancestor is looked up again from the main graph's root patch by id; when
                // that search returns null, the item is labelled Root instead.
                var patchNode = project.MainGraph.RootPatch.FindPatchRecursive(patchid);

                HierarchyItem item;

                if (patchNode != null)
                {
                    item = new HierarchyItem
                    {
                        NameGetter = () => patchNode.Title,
                        UniqueId = patchid
                    };
                }
                else
                {
                    item = new HierarchyItem
                    {
                        NameGetter = () => "Root",
                        UniqueId = patchid
                    };
                }

                items.Add(item);

                patch = patch.ParentPatch;
            }

            // Items were collected innermost first, so reversing puts the outermost patch at index
            // zero; a node with no parent patch yields an empty array.
            items.Reverse();

            return items.ToArray();
        }
    }
}
