/*
 * Matcap material for the layer renderer. It keeps a color and two flip flags in one struct and
 * uploads the whole struct to a pixel-stage dynamic constant buffer whenever any of them is set.
 * The pipeline takes options and a pixel shader from it, then calls Prepare and later Clean.
 * Prepare binds the buffer and, when InputTexture is set, a sampler and the texture at pixel slot
 * 0; Clean detaches that texture. Dispose frees the buffer and returns the shared shader
 * collection.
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
    /// Matcap 渲染物质
    /// </summary>
    public class MatcapMaterial : IDirect3D11PixelMaterial, IDisposable
    {
        /// <summary>
        /// Used for the default sampler lookup in Prepare and to release the shader collection in
        /// Dispose.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBufferWithData<matData> materialBuffer;

        private MatcapShaders shaders;

        /// <summary>
        /// Matcap 输入
        /// </summary>
        public Texture2dReadView InputTexture;

        /// <summary>
        /// Matcap 采样器
        /// </summary>
        public SamplerState InputSampler;

        /// <summary>
        /// 材质颜色
        /// </summary>
        public Color4 Color
        {
            set
            {
                this.mat.color = value;

                // Uploads the full struct, so the current FlipY and FlipNormal values go along
                // with the new color.
                this.materialBuffer.SetData(ref this.mat);
            }
        }

        /// <summary>
        /// CPU copy of the constant buffer contents; its field order sets the bytes the pixel
        /// shader reads.
        /// </summary>
        private struct matData
        {
            public SharpDX.Color4 color;

            /// <summary>
            /// Flags are stored as int 1 or 0 rather than bool.
            /// </summary>
            public int flipY;

            public int flipNormal;
        }

        /// <summary>
        /// Lets each setter change one field while re-uploading the other two unchanged; until a
        /// setter runs it holds default values (zero color and both flags 0).
        /// </summary>
        private matData mat;

        /// <summary>
        /// Write-only, like Color and FlipNormal; the values can't be read back from the material.
        /// </summary>
        public bool FlipY
        {
            set
            {
                this.mat.flipY = value ? 1 : 0;

                this.materialBuffer.SetData(ref this.mat);
            }
        }

        public bool FlipNormal
        {
            set
            {
                this.mat.flipNormal = value ? 1 : 0;

                this.materialBuffer.SetData(ref this.mat);
            }
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public MatcapMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice ?? throw new ArgumentNullException(nameof(graphicsDevice));

            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<matData>(0, ResourceBindingStageFlags.Pixel);

            // PreferShared collection; Dispose releases it through the factory instead of
            // disposing it.
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<MatcapShaders>(SchaderCollectionStorage.PreferShared);
        }

        /// <summary>
        /// The options are the same for every render phase: normals and world position are
        /// required, while tangents and texture coordinates are turned off.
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
                TextureCoordinates = FeatureRequirement.Disabled,
                VertexColor = FeatureRequirement.Optional,

                WritesCustomDepth = false
            };
        }

        /// <summary>
        /// Ignores both the vertex source and the phase, because only one matcap shader variant is
        /// used.
        /// </summary>
        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult,
            RenderPhaseType renderPhase)
        {
            return this.shaders.GetShader();
        }

        public void Prepare(RenderLayerContext layerContext)
        {
            var c = layerContext.GraphicsContext;

            // The constant buffer is bound on every Prepare, even when no texture is set.
            this.materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);

            // if the input texture is not null ,just attach to the shader
            if (this.InputTexture != null)
            {
                if (this.InputSampler == null)
                {
                    // Falls back to the PointWrap preset and stores it in the public field, so
                    // later calls see it as if a caller had set it.
                    this.InputSampler = this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointWrap);
                }

                c.ResourceBindings.AttachSampler(this.InputSampler, 0, ResourceBindingStageFlags.Pixel);

                c.ResourceBindings.AttachTextureReadView(this.InputTexture, 0, ResourceBindingStageFlags.Pixel);
            }
        }

        public void Clean(RenderLayerContext layerContext)
        {
            if (this.InputTexture != null)
            {
                // Only the read view is detached; the sampler stays bound. Clean tests
                // InputTexture again, so changing it between Prepare and Clean makes the two
                // disagree.
                layerContext.GraphicsContext.ResourceBindings.DetachResourceReadView(0,
                    ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // InputTexture and InputSampler are not disposed here.
            Utilities.SafeDispose(ref this.materialBuffer);

            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
