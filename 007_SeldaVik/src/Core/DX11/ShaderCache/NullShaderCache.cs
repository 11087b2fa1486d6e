/*
 * Cache that stores nothing: Register discards its input and every lookup misses, so a
 * ShaderFactory using it compiles on every request.
 */
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderCache
{
    public class NullShaderCache : IShaderCache
    {
        public void Register(ShaderDescriptor element, ShaderBytecode byteCode)
        {
        }

        public bool TryGetByteCode(ShaderDescriptor element, out ShaderBytecode byteCode)
        {
            byteCode = null;
            return false;
        }
    }
}
