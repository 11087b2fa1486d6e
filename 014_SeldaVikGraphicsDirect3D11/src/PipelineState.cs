using SharpDX.Direct3D11;
namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Represents a state which consists of several shaders and constants.
    /// </summary>
    public struct PipelineState
    {
        /// <summary>
        /// The vertex shader for the pipeline
        /// </summary>
        public VertexShaderResource vertexShader;
        /// <summary>
        /// The hull shader for the pipeline
        /// </summary>
        public HullShaderResource hullShader;
        /// <summary>
        /// The domain shader for the pipeline
        /// </summary>
        public DomainShaderResource domainShader;
        /// <summary>
        /// The geometry shader for the pipeline
        /// </summary>
        public GeometryShaderResource geometryShader;
        /// <summary>
        /// The pixel shader for the pipeline
        /// </summary>
        public PixelShaderResource pixelShader;

        /// <summary>
        /// Constructs a new pipeline state
        /// </summary>
        /// <param name="vertexShader">Vertex shader</param>
        /// <param name="hullShader">Hull shader</param>
        /// <param name="domainShader">Domain shader</param>
        /// <param name="geometryShader">Geometry shader</param>
        /// <param name="pixelShader">Fragment/Pixel shader</param>
        public PipelineState(VertexShaderResource vertexShader,
            HullShaderResource hullShader, DomainShaderResource domainShader,
            GeometryShaderResource geometryShader, PixelShaderResource pixelShader)
        {
            // Any stage may be null. Apply then unbinds that stage instead of leaving whatever was
            // bound before.
            this.vertexShader = vertexShader;
            this.hullShader = hullShader;
            this.domainShader = domainShader;
            this.geometryShader = geometryShader;
            this.pixelShader = pixelShader;
        }

        /// <summary>
        /// Constructs the vertex and pixel shader of the pipeline
        /// </summary>
        /// <param name="vertexShader">The vertex shader</param>
        /// <param name="pixelShader">The pixel shader</param>
        public static PipelineState VSPS(VertexShaderResource vertexShader, PixelShaderResource pixelShader)
        {
            // Hull, domain and geometry stay null, so applying this pipeline clears those stages
            // on the context.
            return new PipelineState(vertexShader, null, null, null, pixelShader);
        }

        /// <summary>
        /// Constructs the vertex, geometry, and pixel shader of the pipeline
        /// </summary>
        /// <param name="vertexShader">The vertex shader</param>
        /// <param name="geometryShader">The geometry shader</param>
        /// <param name="pixelShader">The pixel shader</param>
        public static PipelineState VS_GS_PS(VertexShaderResource vertexShader, GeometryShaderResource geometryShader, PixelShaderResource pixelShader)
        {
            return new PipelineState(vertexShader, null, null, geometryShader, pixelShader);
        }

        /// <summary>
        /// Returns a new PipelineState object with the specified 
        /// descriptors for the hull and domain shaders
        /// </summary>
        /// <param name="hullShader">The hull shader</param>
        /// <param name="domainShader">The domain shader</param>
        public PipelineState WithTesselation(HullShaderResource hullShader, DomainShaderResource domainShader)
        {
            // PipelineState is a struct, so this copy is independent. The receiver keeps its own
            // hull and domain shaders.
            var clone = this;
            clone.hullShader = hullShader;
            clone.domainShader = domainShader;
            return clone;
        }

        /// <summary>
        /// Internal method to set all pipeline shaders into a device context
        /// </summary>
        internal void Apply(SharpDX.Direct3D11.DeviceContext deviceContext)
        {
            // All five stages are set on every call, null ones included, so none of them keeps a
            // shader from a previously applied pipeline. The null-conditional passes null for an
            // absent stage, which Direct3D 11 takes as unbinding it.
            deviceContext.VertexShader.Set(this.vertexShader?.Shader);
            deviceContext.HullShader.Set(this.hullShader?.Shader);
            deviceContext.DomainShader.Set(this.domainShader?.Shader);
            deviceContext.GeometryShader.Set(this.geometryShader?.Shader);
            deviceContext.PixelShader.Set(this.pixelShader?.Shader);
        }
    }
}
