/*
 * Holds a mutable list of node metadata and rescans for nodes, returning a scan result.
 */
using System.Collections.Generic;

namespace SeldaVik.Runtime
{
    public interface INodeLister
    {
        List<INodeMetadata> Nodes { get; }

        NodeListerScanResult Rescan();
    }
}
