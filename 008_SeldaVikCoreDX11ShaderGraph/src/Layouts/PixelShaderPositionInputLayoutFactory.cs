namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    using SharpDX.D3DCompiler;
    using SharpDX.Direct3D;

    /// <summary>
    /// A pre-built input for position processing in the pixel shader
    /// </summary>
    public class PixelShaderPositionInputLayoutFactory : IShaderInputLayoutFactory
    {
        /// <summary>
        /// Returns a set of input parameters where the input position is SV_Position
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // The slot is given explicitly as 0, which is also the default. The value is a
                // float4 with the SV_POSITION semantic.
                var position = ParameterDescriptionExtentionMethods
                         .WithName(
                         ParameterDescriptionExtentionMethods
                         .AsVector4(
                         ParameterDescriptionExtentionMethods
                         .AsInput(
                             ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription))
                         , 0)),
                         "inputPosition",
                         "SV_POSITION");

                // A new single-element array is built on every get, so callers may change it
                // freely.
                return new ParameterDescription[]
                {
                    position
                };
            }
        }
    }
}
