namespace SeldaVik.Core.DX11.ShaderCache
{
    using SharpDX.D3DCompiler;

    /// <summary>
    /// Cache of <see cref="Effect"/>s. Cached Effects should be used via <see cref="IResourceProvider"/>.
    /// </summary>
    public interface IShaderCache
    {
        /// <summary>
        /// Returns the byteCode for the given descriptor if it exists in the cache.
        /// </summary>
        /// <param name="descriptor">The descriptor that defines an effect.</param>
        /// <param name="byteCode">If true, the bytecode from disk.</param>
        /// <returns>True if the cacheManager contains the compiled effect.</returns>
        bool TryGetByteCode(ShaderDescriptor descriptor, out ShaderBytecode byteCode);

        /// <summary>
        /// Notifies the cacheManager that the specified byteCode is for the compiled effect defined by the give descriptor.
        /// </summary>
        /// <param name="descriptor">The effect descriptor.</param>
        /// <param name="byteCode">The byteCode for the given descriptor.</param>
        void Register(ShaderDescriptor descriptor, ShaderBytecode byteCode);
    }
}
