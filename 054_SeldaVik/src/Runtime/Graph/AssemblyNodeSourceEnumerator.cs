using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
 /// Enumerates node list sources via type definition search criteria
 /// </summary>
 public sealed class AssemblyNodeSourceEnumerator : INodeListerSourceEnumerator
 {
     /// <summary>
    /// Provides the loaded assemblies within the application.
    /// </summary>
    private readonly AssemblyLister lister;

    private List<NodeListerSource> sources = new List<NodeListerSource>();
    
     /// <summary>
     /// The view is live: after a Rescan, readers see the new contents rather than a snapshot.
     /// </summary>
     public IReadOnlyList<NodeListerSource> Sources => sources;

    /// <summary>
    /// Initializes this source enumerator with the loaded assemblies
    /// </summary>
    /// <param name="lister">Provides the assemblies to enumerate node definitions from</param>
    public AssemblyNodeSourceEnumerator(AssemblyLister lister)
    {
        this.lister = lister;
        // Scanning in the constructor means Sources is filled as soon as the object is built.
        Rescan();
    }

    /// <summary>
    /// Initiates a new scan for nodes
    /// </summary>
    public void Rescan()
    {
        // Clearing first keeps assemblies from being listed twice when Rescan is called again.
        sources.Clear();
        // add all available assemblies
        var availableAssemblies = lister.Assemblies;
        for (int i = 0; i < availableAssemblies.Count; i++)
        {
            var spA = availableAssemblies[i];
            // skip dynamic assemblies
            if (spA.IsDynamic == true)
            {
                // Dynamic assemblies are skipped; they do not support GetExportedTypes, which the
                // listers call.
                continue;
            }

            var listSource = NodeListerSource.Object(spA);
            sources.Add(listSource);
        }

    }
 }
}
