using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public struct SingleBufferProcessorOptions
    {
        //! size of the output buffer elements. Must be aligned to 4 bytes.
        public int OutputStride;
        /// <summary>
        /// Run over the input, dispatching enough groups of GroupSize threads to cover InputCount
        /// elements.
        /// </summary>
        public ComputeShaderResource ComputeShader;
        public int GroupSize;
        
        public int InputCount;

        public bool IgnoreData;
    }
}
