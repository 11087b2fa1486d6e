using System.Linq;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Contains the arguments for a <see cref="D3D11RenderPipelineComponent.DrawInstanced(ref DrawInstancedArgs)"/> call.
    /// </summary>
    public struct DrawInstancedArgs
    {
        /// <summary>
        /// The number of vertices to draw.
        /// </summary>
        public int VertexCount;

        /// <summary>
        /// The number of instances to draw.
        /// </summary>
        public int InstanceCount;

        /// <summary>
        /// The index of the first vertex.
        /// </summary>
        public int StartVertexLocation;

        /// <summary>
        /// A value added to each index when reading per-instance data from a vertex buffer.
        /// </summary>
        public int StartInstanceLocation;

        /// <summary>
        /// Defaults draw one vertex for one instance. default(DrawInstancedArgs) leaves both counts
        /// at zero and draws nothing.
        /// </summary>
        public DrawInstancedArgs(int vertexCount = 1, int instanceCount = 1, int startVertexLocation = 0, int startInstanceLocation = 0)
        {
            VertexCount = vertexCount;
            InstanceCount = instanceCount;
            // Assignment order does not matter here, since every field is set independently.
            StartInstanceLocation = startInstanceLocation;
            StartVertexLocation = startVertexLocation;
        }
    }
}
