/*
 * Builds a fixed pixel shader output layout with two float4 values, albedo on SV_TARGET0 and
 * normals on SV_TARGET1. Each get builds new descriptors by hand and returns a new array, so a
 * caller that edits the result does not change what the next caller gets.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    /// <summary>
    /// A pre-built output with Albedo and Normals
    /// </summary>
    public class PixelShaderAlbedoNormalsOutputLayoutFactory : IShaderOutputLayoutFactory
    {
        /// <summary>
        /// Returns a set of output parameters where the albedo is SV_TARGET0 and the normals are SV_TARGET1.
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // A float vector with 4 columns and 1 row, which GetParameterType maps to Vector4.
                // All register and component offsets are zero, so only Name and SemanticName set
                // the two entries apart.
                var albedo = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 4,
                    Rows = 1,
                    Flags = ParameterFlags.In,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Name = "albedo",
                    InterpolationMode = InterpolationMode.Undefined,
                    SemanticName = "SV_TARGET0",
                    Type = ShaderVariableType.Float
                };

                // Matches albedo field for field except Name and SemanticName, so TestEquality
                // between the two returns false only because of those two strings.
                var norm = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 4,
                    Rows = 1,
                    Flags = ParameterFlags.In,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Name = "norm",
                    InterpolationMode = InterpolationMode.Undefined,
                    SemanticName = "SV_TARGET1",
                    Type = ShaderVariableType.Float
                };

                // Array order sets the index: albedo is 0 and norm is 1. That is the index a
                // caller would pass to ShaderInputValue.FromDescription or
                // ShaderOutputValue.FromDescription along with the matching descriptor.
                return new ParameterDescription[]
                {
                    albedo, norm
                };
            }
        }
    }
}
