namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    using SharpDX.D3DCompiler;
    using SharpDX.Direct3D;

    /// <summary>
    /// A pre-built input with position and texture coordinates
    /// </summary>
    public class PositionUVInputLayoutFactory : IShaderInputLayoutFactory
    {
        /// <summary>
        /// Returns a set of input parameters where the input position is SV_POSITION and the texture coordinate is TEXCOORD0.
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // A new array is built on every get. Position is float4 on SV_POSITION and the
                // texture coordinate is float2 on TEXCOORD0. The semantics must match the output
                // of the preceding stage.
                return new ParameterDescription[]
                {
                ParameterDescriptionExtentionMethods
                    .WithName(
                    ParameterDescriptionExtentionMethods
                    .AsVector4(
                    ParameterDescriptionExtentionMethods
                    .AsInput(
                        ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription)))),
                    "inputPos",
                    "SV_POSITION"),

                ParameterDescriptionExtentionMethods
                .WithName(
                    ParameterDescriptionExtentionMethods
                    .AsVector2(
                    ParameterDescriptionExtentionMethods
                    .AsInput(
                        ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription)))),
                    "inputTex",
                    "TEXCOORD0")
                };
            }
        }
    }
}
