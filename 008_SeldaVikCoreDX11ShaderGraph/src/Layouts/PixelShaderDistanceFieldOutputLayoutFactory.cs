/*
 * Describes a single pixel shader output named outputColor on SV_TARGET, built with an object
 * initializer instead of the helper chain. The getter returns a new one-element array on each
 * call.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    /// <summary>
    /// A pre-built output for distance field processing
    /// </summary>
    public class PixelShaderDistanceFieldOutputLayoutFactory : IShaderOutputLayoutFactory
    {
        /// <summary>
        /// Returns a set of output parameters where the output color is SV_TARGET.
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // Class is Vector with a single column, not the Scalar class that AsFloat would
                // set. A descriptor built with AsFloat therefore does not pass TestEquality
                // against this one.
                var colorValue = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 1,
                    Rows = 1,
                    Flags = ParameterFlags.In,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Name = "outputColor",
                    InterpolationMode = InterpolationMode.Undefined,
                    SemanticName = "SV_TARGET",
                    Type = ShaderVariableType.Float
                };

                return new ParameterDescription[]
                {
                    colorValue
                };

            }
        }
    }
}
