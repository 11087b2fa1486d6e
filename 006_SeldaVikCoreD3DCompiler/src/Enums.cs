/*
 * Enumerations for the shader data source kind and the shader target level.
 */
namespace SeldaVik.Core.D3DCompiler
{
    public enum ShaderDataType
    {
        File,
        Text
    }

    public enum ShaderTargetLevel
    {
        Unspecified,
        Level11,
        Level11_1
    }
}
