namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Turns one descriptor, including its macros, into compiled code.
    /// </summary>
    public interface IShaderByteCodeBuilder
    {
        ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor);

        /// <summary>
        /// The file on disk the descriptor's source is read from (watched for hot reload).
        /// </summary>
        string ResolveShaderPath(ShaderDescriptor shaderDescriptor);
    }
}
