using System.Collections.Generic;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Lists the sources that node listers read; Rescan lists them again.
    /// </summary>
    public interface INodeListerSourceEnumerator
    {
        IReadOnlyList<NodeListerSource> Sources { get; }

        void Rescan();
    }
}
