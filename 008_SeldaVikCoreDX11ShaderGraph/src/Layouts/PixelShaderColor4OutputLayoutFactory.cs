using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    /// <summary>
    /// A pre-built output with a four component color
    /// </summary>
    public class PixelShaderColor4OutputLayoutFactory : IShaderOutputLayoutFactory
    {
        /// <summary>
        /// Returns a set of output parameters where the output color is SV_TARGET.
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // This is a float4 color on SV_TARGET and is built with the same chain as the
                // input layouts.
                var color = ParameterDescriptionExtentionMethods
                    .WithName(
                    ParameterDescriptionExtentionMethods
                    .AsVector4(
                    ParameterDescriptionExtentionMethods
                    .AsInput(
                        ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription)))),
                    "outputColor",
                    "SV_TARGET");

                // A new single-element array is built on every get, so callers may change it
                // freely.
                return new ParameterDescription[]
                {
                    color
                };
            }
        }
    }
}
