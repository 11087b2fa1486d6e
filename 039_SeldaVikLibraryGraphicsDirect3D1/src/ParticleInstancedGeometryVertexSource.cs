/*
 * Draws one geometry many times with hardware instancing and feeds particle positions, plus colors
 * and sizes when the particle reader has them, to the vertex stage. Self stores the inputs.
 * CheckPixelMaterialOptions then matches the pixel material and fills the options field, which
 * Prepare reads to pick the binding context and vertex fetch shader. Calls must follow that order:
 * CheckPixelMaterialOptions reads the particle reader, and Prepare uses whatever options were last
 * written. Clean unbinds the vertex-stage read views afterwards, and Dispose returns the shader
 * collection to the device's factory.
 */
using SharpDX;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Vertex source for instanced geometry
    /// </summary>
    [ServiceImporter]
    public class ParticleInstancedGeometryVertexSource : IDirect3D11VertexSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Taken from the device factory in the constructor and released in Dispose; for a given
        /// options value it supplies both the binding context and the vertex fetch shader.
        /// </summary>
        InstancedGeometryVertexFetchShaders vertexFetchShaders;

        Geometry geometry;
        ParticleReader particleReader;
        Matrix worldTransform;
        int instanceCount;
        /// <summary>
        /// Written by CheckPixelMaterialOptions and read by Prepare; before the first check it
        /// holds default values.
        /// </summary>
        GeometryRendererOptions options;

        public ParticleInstancedGeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<InstancedGeometryVertexFetchShaders>(0);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
        }

        [Metadata("flt.library.graphics.direct3d11.vertexsources.particlegeometry", "InstancedParticles", "Direct3D11",
         SubCategory = "VertexSource", Author = "daldetro", Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(
            Geometry geometry,
            ParticleReader particleReader,
            Matrix worldTransform,
            int instanceCount
            )
        {
            // Only stores the inputs and validates none of them, so a null reader fails later, at
            // CheckPixelMaterialOptions or Prepare.
            this.geometry = geometry;
            this.particleReader = particleReader;
            this.worldTransform = worldTransform;
            this.instanceCount = instanceCount;
            return this;
        }

   
        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;
            GeometryBindingContext geometryBindings = vertexFetchShaders.GetBindingContext(options);
            // If the geometry cannot be attached with these bindings, the method does nothing: it
            // sets no shader, matrix or buffer and issues no draw.
            if (ctx.TryAttachGeometry(geometry, geometryBindings))
            {
                VertexShaderResource vs = vertexFetchShaders.GetVertexfetcher(options);
                ctx.SetPipelineState(PipelineState.VSPS(vs, pixelShader));
                layerContext.SetWorldMatrix(ctx, ref worldTransform);

                // Positions are always bound; the two optional buffers below follow the same
                // options the vertex fetch shader was chosen with.
                layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(particleReader.GetReadView(ParticleAttribute.Position), (int)BindingTarget.ParticlePositionBuffer, ResourceBindingStageFlags.Vertex);

                if (options.SourceProvidesColor)
                {
                    layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(particleReader.GetReadView(ParticleAttribute.Color), (int)BindingTarget.ParticleColorBuffer, ResourceBindingStageFlags.Vertex);
                }
                if (options.SourceProvidesSize)
                {
                    layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(particleReader.GetReadView(ParticleAttribute.Size), (int)BindingTarget.ParticleSizeBuffer, ResourceBindingStageFlags.Vertex);
                }
                int cnt = instanceCount;
                // instanceCount is passed through unchanged, so a count of 1000 draws the geometry
                // 1000 times in one call.
                geometry.DrawInstanced(ctx, cnt);
            }

        }

        public void Clean(RenderLayerContext layerContext)
        {
            // Unbinds three vertex-stage read view slots, starting at VSAttachmentStart; Prepare
            // binds at most three particle buffers.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews((int)(DefaultBindings.VSAttachmentStart), 3, ResourceBindingStageFlags.Vertex);
        }

        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {
            // This local hides the options field. Every feature is marked optional, so the
            // material's requirements decide what the match result enables.
            VertexSourceOptions options = new VertexSourceOptions();
            {
                options.NormalVector = FeatureRequirement.Optional;
                options.TangentSpace = FeatureRequirement.Optional;
                options.TextureCoordinates = FeatureRequirement.Optional;
                options.VertexColor = FeatureRequirement.Optional;
                options.WorldPosition = FeatureRequirement.Optional;
                options.ObjectId = FeatureRequirement.Optional;
            }
            bool success = RenderPipelineUtilities.TryMatchPipeline(ref options, ref pixelMaterialOptions, out result);

            // The field is updated even when matching fails, so the next Prepare uses these
            // settings whatever the return value.
            this.options.DepthOnlyRendering = false;
            this.options.TexturingEnabled = result.TextureCoordinates;
            this.options.NormalMappingEnabled = result.TangentSpace;
            this.options.ShadingModel = pixelMaterialOptions.ShadingModel;
            this.options.TesselationEnabled = false;
            // Color and size depend on whether the reader has those attributes, not on the
            // material, and they decide which extra buffers Prepare binds.
            this.options.SourceProvidesColor = particleReader.HasAttribute(ParticleAttribute.Color);
            this.options.SourceProvidesSize = particleReader.HasAttribute(ParticleAttribute.Size);
            this.options.ObjectIdEnabled = pixelMaterialOptions.ObjectId != FeatureRequirement.Disabled;

            return success;
        }
    }
}
