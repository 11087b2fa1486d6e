namespace SeldaVik.Core.DX11.ShaderGraph
{
    /// <summary>
    /// Represents the ShaderNodeType
    /// </summary>
    public enum ShaderNodeType
    {
        /// <summary>
        /// An input node
        /// </summary>
        Input = 0,

        /// <summary>
        /// An function node
        /// </summary>
        Function = 1,

        /// <summary>
        /// A output node
        /// </summary>
        Output = 2
    }
}
