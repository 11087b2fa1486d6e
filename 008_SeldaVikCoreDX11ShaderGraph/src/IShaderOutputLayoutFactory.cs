using SharpDX.Direct3D;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    /// <summary>
    /// Represents an output factory that tells which kind of output parameters is being provided
    /// </summary>
    public interface IShaderOutputLayoutFactory
    {
        /// <summary>
        /// Gets the parameters for output
        /// </summary>
        ParameterDescription[] Parameters { get; }
    }
}
