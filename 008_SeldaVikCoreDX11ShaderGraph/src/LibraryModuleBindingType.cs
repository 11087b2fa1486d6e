namespace SeldaVik.Core.DX11.ShaderGraph
{
    /// <summary>
    /// Represents binding types of a library module item
    /// </summary>
    public enum LibraryModuleBindingType
    {
        /// <summary>
        /// A constant buffer
        /// </summary>
        ConstantBuffer = 0,

        /// <summary>
        /// A sampler of images
        /// </summary>
        Sampler = 1,

        /// <summary>
        /// A resource view used as input
        /// </summary>
        ShaderResourceView = 2,

        /// <summary>
        /// A resource view used as output
        /// </summary>
        UnorderedView = 3,
    }
}
