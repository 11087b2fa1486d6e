/*
 * Renders a particle system as instanced copies of a geometry with a flat colour and an optional
 * texture. SolidColor only stores its inputs in fields and returns a render-layer command. That
 * command later calls Draw, which reads the fields, so the latest call's values are used. Draw
 * picks shader variants from whether a texture and per-particle colours exist, binds constant
 * buffers, a sampler and particle buffers, draws, and then unbinds the read views.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SimpleShadingParticles : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Holds the diffuse colour as RGB for the pixel stage; alpha is not stored.
        /// </summary>
        DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Holds the texture tiling factors for the vertex stage.
        /// </summary>
        DynamicConstantBuffer texTilingBuffer;
        SimpleShadingShaders shaders;
        InstancedGeometryVertexFetchShaders vertexFetchShaders;

        /// <summary>
        /// Inputs captured by SolidColor and read by Draw when the command runs.
        /// </summary>
        SeldaVik.Graphics.Direct3D11.Geometry geometry;
        SeldaVik.Graphics.Direct3D11.Particles.ParticleReader particleSystem;
        Color4 diffuseColor;
        Vector2 textureTiling;
        Texture2dReadView diffuseTexture;

        public SimpleShadingParticles(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            materialBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
            texTilingBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SimpleShadingShaders>(SchaderCollectionStorage.PreferShared);
            vertexFetchShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<InstancedGeometryVertexFetchShaders>(SchaderCollectionStorage.PreferShared);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);

            Utilities.SafeDispose(ref materialBuffer);
            Utilities.SafeDispose(ref texTilingBuffer);
        }

        /// <summary>
        /// Builds nothing on the GPU; it returns a command that draws with whatever values the
        /// fields hold when the command executes.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.forward.simpleshadingparticles", "SimpleShading", "Direct3D11", SubCategory = "RenderLayers.Particles", Author = "jdoe", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            SeldaVik.Graphics.Direct3D11.Geometry geometry,
            SeldaVik.Graphics.Direct3D11.Particles.ParticleReader particleSystem,
            [Default(new float[] { 1f, 1f, 1f, 1f })]
            Color4 diffuseColor,
            [Default(new float[] { 1f, 1f })]
            Vector2 textureTiling,
            Texture2dReadView diffuseTexture)
        {
            this.geometry = geometry;
            this.particleSystem = particleSystem;
            this.diffuseColor = diffuseColor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;

            return RenderLayerItem.Command("Particles-Simple Shading", Draw);
        }

        void Draw(RenderLayerContext layerContext)
        {
            // Without geometry or a particle system, nothing is bound and nothing is drawn.
            if (geometry == null || particleSystem == null)
                return;

            var gfx = layerContext.GraphicsContext;
            var geometryOptions = new GeometryRendererOptions()
            {
                TexturingEnabled = diffuseTexture != null,
            };

            // Per-particle colour is used only when the system carries a Color attribute.
            if (particleSystem.HasAttribute(ParticleAttribute.Color))
                geometryOptions.SourceProvidesColor = true;

            var bindingContext = vertexFetchShaders.GetBindingContext(geometryOptions);
            // Binding and drawing happen only if the geometry attaches to this binding context;
            // otherwise the draw is skipped without error.
            if (gfx.TryAttachGeometry(geometry, bindingContext))
            {
                // Slot layout: colour in pixel constant buffer 0, tiling in vertex constant buffer
                // 1, and the linear-wrap sampler in pixel sampler 0.
                gfx.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
                gfx.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
                gfx.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);

                // Positions go to vertex read slot 0, and colours, when present, go to vertex read
                // slot 1.
                gfx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Position), 0, ResourceBindingStageFlags.Vertex);
                if(geometryOptions.SourceProvidesColor)
                    gfx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Color), 1, ResourceBindingStageFlags.Vertex);
                if (geometryOptions.TexturingEnabled)
                    gfx.ResourceBindings.AttachTextureReadView(diffuseTexture, 0, ResourceBindingStageFlags.Pixel);

                gfx.SetPipelineState(shaders.GetPipeline(vertexFetchShaders, geometryOptions));

                // ToVector3 drops alpha, so a colour of (1, 0.5, 0, 0.3) is written as (1, 0.5,
                // 0).
                gfx.WriteConstantBuffer(materialBuffer, diffuseColor.ToVector3());
                gfx.WriteConstantBuffer(texTilingBuffer, textureTiling);

                // Identity world transform, so no extra object transform is applied on top of the
                // particle positions.
                var f = Matrix.Identity;
                layerContext.SetWorldMatrix(gfx, ref f);
                particleSystem.DrawGeometry(layerContext.GraphicsContext, geometry);

                // Unbinds all three read-view slots that may have been used, even when colour or
                // texture were not bound, so later layers do not see stale views.
                gfx.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
                gfx.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Vertex);
                gfx.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }
        }
    }
}
