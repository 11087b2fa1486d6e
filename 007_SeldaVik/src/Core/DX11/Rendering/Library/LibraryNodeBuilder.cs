/*
 * Creates node instances by passing the metadata's system name and the target container to a
 * factory delegate supplied at construction.
 */
using SeldaVik.API;
using SeldaVik.API.Graph;
using System;

namespace SeldaVik.Core.DX11.Rendering.Library
{
    public class LibraryNodeBuilder: INodeBuilder
    {
        readonly Func<string,INodeContainer, INodeInstance> createnodeFunc;
        public LibraryNodeBuilder(Func<string,INodeContainer, INodeInstance> createNodeFunc)
        {
            createnodeFunc = createNodeFunc;
        }

        public INodeInstance CreateNode(INodeMetadata nodemetadata, INodeContainer container)
        {
            // Only the system name is forwarded; other metadata is ignored.
            return createnodeFunc.Invoke(nodemetadata.SystemName, container);
        }
    }


}
