using System.Linq;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Contains the arguments for a <see cref="D3D11RenderPipelineComponent.DrawIndexedInstanced(ref DrawIndexedInstancedArgs)"/> call.
    /// </summary>
    public struct DrawIndexedInstancedArgs

    {
        /// <summary>
        /// The number of indices read from the index buffer for each instance.
        /// </summary>
        public int IndicesCount;

        /// <summary>
        /// The number of instance to draw.
        /// </summary>
        public int InstanceCount;

        /// <summary>
        /// The location of the first index read by the GPU from the index buffer.
        /// </summary>
        public int StartIndexLocation;

        /// <summary>
        /// A value added to each index before reading a vertex from the vertex buffer.
        /// </summary>
        public int BaseVertexLocation;

        /// <summary>
        /// A value added to each index before reading per-instance data from a vertex buffer.
        /// </summary>
        public int StartInstanceLocation;

        /// <summary>
        /// Defaults draw one index for one instance from the start of the buffers.
        /// default(DrawIndexedInstancedArgs) has zero counts and so draws nothing.
        /// </summary>
        public DrawIndexedInstancedArgs(int indicesCount = 1, int instanceCount = 1, int startIndexLocation = 0, int baseVertexLocation = 0, int startInstanceLocation = 0)
        {
            IndicesCount = indicesCount;
            InstanceCount = instanceCount;
            StartIndexLocation = startIndexLocation;
            // The base vertex is added to each fetched index. With index 3 and base 100, vertex
            // 103 is read. Only this field may be negative.
            BaseVertexLocation = baseVertexLocation;
            StartInstanceLocation = startInstanceLocation;
        }
    }

}
