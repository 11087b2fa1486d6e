// Stand-in for FeralTic's eVertexBufferWriteMode (the FeralTic DX11 layer, see README.md): how a
// writeable vertex buffer is written on the GPU.
namespace FeralTic.DX11.Resources
{
    public enum eVertexBufferWriteMode
    {
        None,
        /// <summary>The stream output stage writes it.</summary>
        StreamOut,
        /// <summary>Compute shaders write it through a raw unordered view.</summary>
        StructuredBuffer
    }
}
