namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    using SharpDX.D3DCompiler;
    using SharpDX.Direct3D;

    /// <summary>
    /// A pre-built input for distance field processing
    /// </summary>
    public class PixelShaderDistanceFieldInputLayoutFactory : IShaderInputLayoutFactory
    {
        /// <summary>
        /// Returns a set of input parameters where the input position is SV_POSITION and the distance field position is SDFPOS.
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // A new array is built on every get, so callers may change the result without
                // affecting later calls. Each entry starts from default(ParameterDescription).
                // WithDefaults runs first, then direction, then type, then name, and each step
                // only overwrites its own fields.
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
                    .AsVector3(
                    ParameterDescriptionExtentionMethods
                    .AsInput(
                        ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription)))),
                    "inputTex",
                    "SDFPOS")
                };
            }
        }
    }
}
