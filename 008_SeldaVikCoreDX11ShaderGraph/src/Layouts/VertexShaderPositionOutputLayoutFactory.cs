/*
 * Describes the single vertex shader output, a float4 named outputPosition on SV_POSITION. It is
 * built with the same helper chain as the input layouts, except that AsOutput sets Flags to Out.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    /// <summary>
    /// A output layout for position
    /// </summary>
    public class VertexShaderPositionOutputLayoutFactory : IShaderOutputLayoutFactory
    {
        /// <summary>
        /// Returns a set of output parameters where the output position is SV_POSITION
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // Passing slot 0 gives the same result as AsOutput's default. AsOutput writes the
                // slot to FirstInRegister, and FirstOutRegister keeps the zero set by
                // WithDefaults.
                var position = ParameterDescriptionExtentionMethods
                         .WithName(
                         ParameterDescriptionExtentionMethods
                         .AsVector4(
                         ParameterDescriptionExtentionMethods
                         .AsOutput(
                             ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription))
                         , 0)),
                         "outputPosition",
                         "SV_POSITION");

                // A new array is returned on every get, so editing it does not change the layout
                // other callers receive.
                return new ParameterDescription[]
                {
                    position
                };
            }
        }
    }
}
