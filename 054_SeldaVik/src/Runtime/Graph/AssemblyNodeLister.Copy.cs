using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
 /// Lists nodes from assemblies
 /// </summary>
 public abstract class AssemblyNodeLister<P, N, A> : INodeLister
     where P : IPatch
     where N : INodeInstance
     where A : NodeAttribute
 {
     private AssemblyLister lister;
     /// <summary>
     /// Retrieves instances of nodes
     /// </summary>
     private INodeInstanceProvider instanceprovider;

     /// <summary>
     /// lister is stored here, but Process gets its assemblies only from the source.
     /// </summary>
     public AssemblyNodeLister(AssemblyLister lister, INodeInstanceProvider provider)
     {
        instanceprovider = provider;
        this.lister = lister;
     }

     /// <summary>
     /// Lists nodes from a given source
     /// </summary>
     /// <param name="source">Object to list nodes from</param>
     /// <returns>List of node metadata</returns>
     public IReadOnlyList<INodeMetadata> Process(NodeListerSource source)
     {
        // A fresh list is built on each call. A source that is not an assembly gives an empty
        // list.
        var list = new List<INodeMetadata>();

        // candidate exported types with attribute
        if (source.TryGetObject(out Assembly a))
        {
            // iterate through apparently valid types from the assembly
            try
            {
                // constrained to concrete types
                IEnumerable<Type> types = a.GetExportedTypes()
                    .Where(t => typeof(N).IsAssignableFrom(t)
                                && t.IsConcreteClass()
                                && t.IsGenericTypeDefinition is false
                                && t.HasAttribute<A>());

                // GetExportedTypes is lazy-filtered here. If an exception is thrown while a type
                // is being loaded, the catch below drops the types still left in this assembly,
                // while the ones already added stay in the list.
                foreach (var type in types)
                {
                    // route to defined attribute from constrained type
                    var attrib = type.GetAttributeOrDefault<A>();
                    // Generic definitions are excluded by the filter above, so the non-generic
                    // builder can use the type as it stands.
                    var id = new AssemblyTypeNodeBuilder(instanceprovider, type);

                    var nodedef = new NodeMetadata(attrib, typeof(P), id);
                    // Every custom attribute on the type is kept, the node attribute included, so
                    // that later consumers can inspect them.
                    nodedef.AdditionalAttributes = type.GetCustomAttributes().ToArray();

                    list.Add(nodedef);
                }
            }
            catch { }
        }

        // Failures are swallowed, so a broken assembly gives only the nodes found before the
        // failure.
        return list;
     }
 }
}
