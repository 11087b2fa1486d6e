// Stand-in for FeralTic's DrawIndexedInstancedArgs (the FeralTic DX11 layer, see README.md): the five
// arguments of an indexed instanced draw, as IndexedIndirectBuffer starts with them.
namespace FeralTic.DX11.Resources
{
    public struct DrawIndexedInstancedArgs
    {
        public DrawIndexedInstancedArgs(int indexCountPerInstance, int instanceCount, int startIndexLocation, int baseVertexLocation, int startInstanceLocation)
        {
            IndexCountPerInstance = indexCountPerInstance;
            InstanceCount = instanceCount;
            StartIndexLocation = startIndexLocation;
            BaseVertexLocation = baseVertexLocation;
            StartInstanceLocation = startInstanceLocation;
        }

        public int IndexCountPerInstance;
        public int InstanceCount;
        public int StartIndexLocation;
        public int BaseVertexLocation;
        public int StartInstanceLocation;
    }
}
