/*
 * Unlit material that can also sample a texture. The Color setter uploads a color to a pixel-stage
 * constant buffer. GetPixelShader picks the textured variant of the shared unlit shaders when the
 * vertex source provides texture coordinates and the plain variant otherwise. Prepare binds the
 * buffer and, if InputTexture is set, a sampler and the texture at pixel slot 0. Clean detaches
 * that texture again.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// 无阴影贴图物质
    /// </summary>
    public class UnlitTexturedMaterial : IDirect3D11PixelMaterial, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Holds only the color, written directly by the setter with no CPU copy.
        /// </summary>
        private DynamicConstantBufferWithData<Color4> materialBuffer;

        private UnlitShaders unlitShaders;

        /// <summary>
        /// 输入
        /// </summary>
        public Texture2dReadView InputTexture;

        /// <summary>
        /// 输入采样器
        /// </summary>
        public SamplerState InputSampler;

        /// <summary>
        /// 颜色
        /// </summary>
        public Color4 Color
        {
            set
            {
                this.materialBuffer.SetData(ref value);
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public UnlitTexturedMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice ?? throw new ArgumentNullException(nameof(graphicsDevice));

            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<Color4>(0,
    ResourceBindingStageFlags.Pixel);

            this.unlitShaders =
        graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UnlitShaders>(SchaderCollectionStorage.PreferShared);
        }

        /// <summary>
        /// TextureCoordinates is Optional here, unlike the solid-color materials, so meshes without
        /// UVs still draw through the untextured variant.
        /// </summary>
        public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            return new PixelMaterialOptions()
            {
                FlatNormalsEnabled = false,
                PerformsClipping = false,

                ShadingModel = Core.Graphics.Lights.ShadingModel.PbrMetallic,

                NormalVector = FeatureRequirement.Required,
                WorldPosition = FeatureRequirement.Required,

                TangentSpace = FeatureRequirement.Disabled,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor = FeatureRequirement.Optional,

                WritesCustomDepth = false
            };
        }

        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult,
            RenderPhaseType renderPhase)
        {
            // Without texture coordinates the untextured shader is returned, yet Prepare still
            // binds InputTexture if it is set.
            if (vertexSourceResult.TextureCoordinates)
            {
                return this.unlitShaders.GetShaderTextured(vertexSourceResult.VertexColor);
            }

            return this.unlitShaders.GetShader(vertexSourceResult.VertexColor);
        }

        public void Prepare(RenderLayerContext layerContext)
        {
            var c = layerContext.GraphicsContext;

            this.materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);

            // if the input texture is not null ,just attach to the shader
            if (this.InputTexture != null)
            {
                if (this.InputSampler == null)
                {
                    // Defaults to the PointWrap preset and caches it in the public field.
                    this.InputSampler = this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointWrap);
                }

                c.ResourceBindings.AttachSampler(this.InputSampler, 0, ResourceBindingStageFlags.Pixel);

                // Texture and sampler both use pixel slot 0; Clean detaches the texture from that
                // slot.
                c.ResourceBindings.AttachTextureReadView(this.InputTexture, 0, ResourceBindingStageFlags.Pixel);
            }
        }

        public void Clean(RenderLayerContext layerContext)
        {
            if (this.InputTexture != null)
            {
                // Only the read view is detached. Clean tests InputTexture again, so it should not
                // change between Prepare and Clean.
                layerContext.GraphicsContext.ResourceBindings.DetachResourceReadView(0,
                    ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // InputTexture and InputSampler are not disposed here; only the buffer and the shader
            // collection are handled.
            Utilities.SafeDispose(ref this.materialBuffer);

            this.graphicsDevice.ShaderCollectionFactory.Release(this.unlitShaders);
        }
    }
}
