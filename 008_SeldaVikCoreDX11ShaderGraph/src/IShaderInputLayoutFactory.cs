using SharpDX.Direct3D;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    /// <summary>
    /// Represents an input inspector factory that tell which kind of input parameters is being provided
    /// </summary>
    public interface IShaderInputLayoutFactory
    {
        /// <summary>
        /// Gets the parameters for input
        /// </summary>
        ParameterDescription[] Parameters { get; }
    }
}
