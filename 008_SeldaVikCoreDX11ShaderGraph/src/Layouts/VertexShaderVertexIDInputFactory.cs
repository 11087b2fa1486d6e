namespace SeldaVik.Core.DX11.ShaderGraph.Layouts
{
    using SharpDX.D3DCompiler;
    using SharpDX.Direct3D;

    /// <summary>
    /// A pre-built input for the vertex id in the vertex shader
    /// </summary>
    public class VertexShaderVertexIDInputFactory : IShaderInputLayoutFactory
    {
        /// <summary>
        /// Returns a set of input parameters where the vertex id is SV_VERTEXID
        /// </summary>
        public ParameterDescription[] Parameters
        {
            get
            {
                // The vertex id is a uint scalar, so GetParameterType maps it to uint. The value
                // is system-generated and needs no vertex buffer data.
                var vertexId = ParameterDescriptionExtentionMethods
                         .WithName(
                         ParameterDescriptionExtentionMethods
                         .AsUnsignedInt(
                         ParameterDescriptionExtentionMethods
                         .AsInput(
                             ParameterDescriptionExtentionMethods.WithDefaults(default(ParameterDescription))
                         , 0)),
                         "vertexId",
                         "SV_VERTEXID");

                // A new single-element array is built on every get, so callers may change it
                // freely.
                return new ParameterDescription[]
                {
                    vertexId
                };
            }
        }
    }
}
