namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Turns one descriptor, including its macros, into compiled code.
    /// </summary>
    public interface IShaderByteCodeBuilder
    {
        ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor);
    }
}
