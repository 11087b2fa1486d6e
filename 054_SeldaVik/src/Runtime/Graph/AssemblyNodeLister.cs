/*
 * Finds node types in a list of assemblies and creates instances of them by system name. Rescan
 * rebuilds the map from system name to type and the public Nodes metadata list, both from the
 * lister's current assemblies. CreateNode looks up the type by the metadata's system name and
 * hands it to the instance provider, so it only finds types registered by the most recent Rescan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using SeldaVik.API;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;

namespace SeldaVik.Runtime.Graph
{
    public abstract class AssemblyNodeLister<N, A> : INodeLister
        where N : INodeInstance
        where A : NodeAttribute
    {
        private AssemblyLister lister;
        INodeInstanceProvider instanceprovider;

        // System name -> Node type 
        private Dictionary<string, Type> nodelist = new Dictionary<string, Type>();

        /// <summary>
        /// Subclasses turn a node attribute into metadata; Rescan calls this once for each system
        /// name it keeps.
        /// </summary>
        protected abstract INodeMetadata GetMetadata(A attribute);
        public List<INodeMetadata> Nodes { get; private set; }

        public AssemblyNodeLister
            (AssemblyLister lister, INodeInstanceProvider provider)
        {
            instanceprovider = provider;
            this.lister = lister;
            this.Nodes = new List<INodeMetadata>();
        }

        public NodeListerScanResult Rescan()
        {
            // Both collections are cleared together so that the map and Nodes describe the same
            // set of types after every rescan.
            nodelist.Clear();
            this.Nodes.Clear();

            var result = new List<string>();
            var typelist = new List<Type>();
            var assemblies = lister.Assemblies;
            for (int i = 0; i < assemblies.Count; i++)
            {
                var assembly = assemblies[i];
                // GetExportedTypes is not supported on dynamic assemblies, so they are skipped
                // rather than reported as failures.
                if (assembly.IsDynamic)
                    continue;

                try
                {
                    // Keeps public types that implement N, are concrete classes, are not open
                    // generic definitions and carry attribute A.
                    var types = assembly.GetExportedTypes()
                        .Where(t => (typeof(N)).IsAssignableFrom(t) && t.IsConcreteClass() && !t.IsGenericTypeDefinition_FixUWP() && t.HasAttribute<A>());
                    typelist.AddRange(types);
                }
                catch
                {
                    // An assembly whose types cannot be listed is reported by full name in the
                    // scan result, and the scan goes on with the next assembly.
                    result.Add(assembly.FullName);
                }
            }

            for (int i = 0; i < typelist.Count; i++)
            {
                var type = typelist[i];
                var atr = type.GetAttributeOrDefault<A>(null);
                // On a duplicate system name the first type found wins, in assembly order and then
                // type order; later types with that name are dropped without being reported.
                if (!nodelist.ContainsKey(atr.SystemName))
                {
                    nodelist.Add(atr.SystemName, type);
                    this.Nodes.Add(GetMetadata(atr));
                }
            }

            return new NodeListerScanResult(result);
        }


        public object CreateNode(Guid id, NodeInstanceCreationArguments args)
        {
            // The dictionary indexer throws KeyNotFoundException when the system name was not
            // registered by the last Rescan.
            return instanceprovider.GetInstance(id, nodelist[args.Metadata.SystemName]);
        }
    }
}
