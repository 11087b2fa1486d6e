/*
 * Lists shader byte-code kinds with Undefined first, making it the zero default.
 */
namespace SeldaVik.Core.Graphics
{
    public enum ShaderByteCodeType
    {
        Undefined,
        VertexShader,
        GeometryShader,
        PixelShader,
        ComputeShader,
        HullShader
    }
}
