/*
 * Selects a compile target: one of five shader stages, an effect, or a library.
 */
namespace SeldaVik.Core.D3DCompiler
{
    public enum ShaderCompilerProfileType
    {
        VertexShader,
        HullShader,
        DomainShader,
        GeometryShader,
        PixelShader,
        Effect,
        Library
    }
}
