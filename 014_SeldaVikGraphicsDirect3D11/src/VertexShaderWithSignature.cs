using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Convenience container class.
    /// </summary>
    public sealed class VertexShaderWithSignature
    {
        /// <summary>
        /// The actual vertex shader
        /// </summary>
        public VertexShader VertexShader = null;
        /// <summary>
        /// The bytecode generate by the shader
        /// </summary>
        public byte[] byteCode = null;
    }
}
