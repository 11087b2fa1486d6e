/*
 * Describes the four pixel shader inputs of a deferred pass: a float4 on SV_POSITION, then three
 * float3 values on NORMALSVIEW, POSITIONVIEW and POSITIONWORLD. Each entry is built by a helper
 * chain that runs from the innermost call outward: WithDefaults, then AsInput, then AsVector4 or
 * AsVector3, then WithName. Every get returns a new array.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    /// <summary>
    /// A pre-built input for deferred processing
    /// </summary>
    public class PixelShaderDeferredInputLayoutFactory : IShaderInputLayoutFactory
    {
        /// <summary>
        /// Returns a set of input parameters with the position, the view space normals, the view space position and the world space position.
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // Each chain starts from default(ParameterDescription), and WithDefaults zeroes
                // the offsets. AsInput is called without a slot, so it uses slot 0 and every entry
                // gets FirstInRegister 0 and Flags In. Entries differ only in size, name and
                // semantic. Index 0 maps to Vector4 through GetParameterType, and indices 1 to 3
                // map to Vector3.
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
                    "inputNorm",
                    "NORMALSVIEW"),

                ParameterDescriptionExtentionMethods
                .WithName(
                    ParameterDescriptionExtentionMethods
                    .AsVector3(
                    ParameterDescriptionExtentionMethods
                    .AsInput(
                        ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription)))),
                    "inputPosView",
                    "POSITIONVIEW"),

                ParameterDescriptionExtentionMethods
                .WithName(
                    ParameterDescriptionExtentionMethods
                    .AsVector3(
                    ParameterDescriptionExtentionMethods
                    .AsInput(
                        ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription)))),
                    "inputPosWorld",
                    "POSITIONWORLD")
                };
            }
        }
    }
}
