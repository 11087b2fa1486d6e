/*
 * Gathers node metadata from every registered lister into a case-insensitive system-name index and
 * into per-patch-type lists sorted by name. Scan clears both maps, rescans each lister in turn and
 * registers its nodes, then sorts each patch's list and raises ScanCompleted. Lookups made before
 * the first Scan find nothing.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Runtime.Graph
{
    public class GlobalNodeLister : IGlobalNodeLister
    {
        class NodeComparer : IComparer<INodeMetadata>
        {
            /// <summary>
            /// Orders by name, then by category when names are equal; for example two "Add" nodes
            /// in "Math" and "Vector" sort with Math first.
            /// </summary>
            public int Compare(INodeMetadata x, INodeMetadata y)
            {
                var c = x.Name.CompareTo(y.Name);
                if (c == 0)
                {
                    c = x.Category.CompareTo(y.Category);
                }
                return c;
            }
        }

        private readonly ILogger logger;

        /// <summary>
        /// Keyed by the patch type each node belongs to; every list is sorted at the end of Scan.
        /// </summary>
        private Dictionary<Type, List<INodeMetadata>> nodesperpatch = new Dictionary<Type, List<INodeMetadata>>();

        /// <summary>
        /// Keys are lower-cased system names, so lookups ignore case.
        /// </summary>
        private Dictionary<string, INodeMetadata> systemnames = new Dictionary<string, INodeMetadata>();

        private IEnumerable<INodeLister> registries;

        public IEnumerable<Type> PatchTypes => nodesperpatch.Select(kvp => kvp.Key);

        public event EventHandler ScanCompleted;

        public GlobalNodeLister(ILogger logger, IEnumerable<INodeLister> registries)
        {
            this.logger = logger;
            this.registries = registries;
        }

        public void Scan()
        {
            nodesperpatch.Clear();
            systemnames.Clear();
            foreach (var reg in registries)
            {
                logger.Log(NotificationSeverity.Info, $"Scanning node lister: {reg.GetType().Name}");

                reg.Rescan();

                Register(reg.Nodes);
            }

            foreach (var item in nodesperpatch.Values)
            {
                item.Sort(new NodeComparer());
            }

            ScanCompleted?.Invoke(this, new EventArgs());
        }

        private void Register(IEnumerable<INodeMetadata> nodelist)
        {
            foreach (var node in nodelist)
            {
                var sysname = node.SystemName.ToLower();

                // A second node whose system name differs only in case also counts as a duplicate;
                // the throw leaves Scan midway, with the maps partly filled and ScanCompleted not
                // raised.
                if (systemnames.ContainsKey(sysname))
                {
                    throw new InvalidOperationException($"Duplicate system name detected {sysname}");
                }
                systemnames.Add(node.SystemName.ToLower(), node);


                List<INodeMetadata> metadata;
                if (!nodesperpatch.ContainsKey(node.PatchType))
                {
                    metadata = new List<INodeMetadata>();
                    nodesperpatch.Add(node.PatchType, metadata);
                }
                else
                {
                    metadata = nodesperpatch[node.PatchType];
                }
                if (!metadata.Contains(node))
                {
                    metadata.Add(node);
                }
            }
        }

        public List<INodeMetadata> GetNodeList<T>() where T : AbstractPatch
        {
            return GetNodeList(typeof(T));
        }

        /// <summary>
        /// Returns the stored list itself, so a caller's changes show up in later calls; an unknown
        /// patch type gets a fresh empty list.
        /// </summary>
        public List<INodeMetadata> GetNodeList(Type patchtype)
        {
            if (nodesperpatch.ContainsKey(patchtype))
            {
                return nodesperpatch[patchtype];
            }
            return new List<INodeMetadata>();
        }

        public bool TryFindBySystemName(string systemname, out INodeMetadata metadata)
        {
            if (systemnames.ContainsKey(systemname.ToLower()))
            {
                metadata = systemnames[systemname.ToLower()];
                return true;
            }
            metadata = null;
            return false;
        }

        /// <summary>
        /// Returns null when no node has that system name.
        /// </summary>
        public INodeMetadata FindBySystemName(string systemname)
        {
            TryFindBySystemName(systemname, out INodeMetadata metadata);
            return metadata;
        }
    }
}
