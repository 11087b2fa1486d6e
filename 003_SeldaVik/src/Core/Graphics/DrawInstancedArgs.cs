/*
 * Bundles the vertex count, instance count and their start offsets for a non-indexed instanced
 * draw.
 */
namespace SeldaVik.Core.Graphics
{
    public struct DrawInstancedArgs
    {
        public int VertexCount;
        public int InstanceCount;
        public int StartVertexLocation;
        public int StartInstanceLocation;

        /// <summary>
        /// Defaults give one vertex and one instance from offset zero; fields are assigned in a
        /// different order than the parameters, but each gets its own argument.
        /// </summary>
        public DrawInstancedArgs(int vertexCount = 1,
                                 int instanceCount = 1,
                                 int startVertexLocation = 0,
                                 int startInstanceLocation = 0)
        {
            VertexCount = vertexCount;
            InstanceCount = instanceCount;
            StartInstanceLocation = startInstanceLocation;
            StartVertexLocation = startVertexLocation;
        }
    }
}
