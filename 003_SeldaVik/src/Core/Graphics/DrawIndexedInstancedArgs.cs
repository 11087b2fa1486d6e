/*
 * Bundles the five integers of an indexed, instanced draw: how many indices and instances, and the
 * index, vertex and instance offsets they start from.
 */
namespace SeldaVik.Core.Graphics
{
    public struct DrawIndexedInstancedArgs
    {
        public int IndicesCount;
        public int InstanceCount;
        public int StartIndexLocation;
        public int BaseVertexLocation;
        public int StartInstanceLocation;

        /// <summary>
        /// Defaults give one index and one instance at zero offsets; new DrawIndexedInstancedArgs()
        /// with no arguments instead yields all zeros.
        /// </summary>
        public DrawIndexedInstancedArgs(int indicesCount = 1,
                                        int instanceCount = 1,
                                        int startIndexLocation = 0,
                                        int baseVertexLocation = 0,
                                        int startInstanceLocation = 0)
        {
            IndicesCount = indicesCount;
            InstanceCount = instanceCount;
            StartIndexLocation = startIndexLocation;
            BaseVertexLocation = baseVertexLocation;
            StartInstanceLocation = startInstanceLocation;
        }
    }
}
