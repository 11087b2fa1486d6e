using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
namespace SeldaVik.Core.DX11.ShaderGraph.Layouts.Outputs
{
    /// <summary>
    /// This layout represents an empty output
    /// </summary>
    public class VoidOutputLayoutFactory : IShaderOutputLayoutFactory
    {
        /// <summary>
        /// Gets the layout
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // This returns an empty array rather than null, so callers can iterate it without
                // a null check.
                return new ParameterDescription[] { };
            }
        }
    }
}
