// Stand-in for SharpDX.D3DCompiler (not served here; see README.md): there is no HLSL compiler,
// so bytecode is the bytes it was made from.
namespace SharpDX.D3DCompiler
{
    public class ShaderBytecode
    {
        public ShaderBytecode(byte[] buffer)
        {
            Data = buffer;
        }

        public byte[] Data { get; private set; }
    }
}
