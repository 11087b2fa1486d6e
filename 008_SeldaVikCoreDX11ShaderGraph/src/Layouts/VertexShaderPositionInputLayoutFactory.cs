using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    /// <summary>
    /// A pre-built input for position processing in the vertex shader
    /// </summary>
    public class VertexShaderPositionInputLayoutFactory : IShaderInputLayoutFactory
    {
        /// <summary>
        /// Returns a set of input parameters where the input position is POSITION
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // POSITION is the vertex buffer semantic. It is a float4 on slot 0 and starts from
                // a fresh default value.
                var position = ParameterDescriptionExtentionMethods
                         .WithName(
                         ParameterDescriptionExtentionMethods
                         .AsVector4(
                         ParameterDescriptionExtentionMethods
                         .AsInput(
                             ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription))
                         , 0)),
                         "inputPosition",
                         "POSITION");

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
