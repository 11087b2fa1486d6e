/*
 * Unlit solid-color material that also clips against a sphere. Color and BoundingSphere travel
 * together in MaterialData and are uploaded as one block to a pixel-stage constant buffer whenever
 * Data is set. The material reports PerformsClipping as true and takes the clip-sphere variant of
 * the shared unlit shaders. The variant is chosen by whether the vertex source provides vertex
 * color.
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
    /// 无阴影单一颜色物质
    /// 带剔除球体
    /// </summary>
    public class UnlitSolidColorWithClipSphereMaterial : IDirect3D11PixelMaterial, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBufferWithData<MaterialData> materialBuffer;

        private UnlitShaders unlitShaders;

        /// <summary>
        /// 材质数据
        /// </summary>
        public MaterialData Data
        {
            // Write-only; each assignment replaces both the color and the sphere in the buffer.
            set
            {
                this.materialBuffer.SetData(ref value);
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public UnlitSolidColorWithClipSphereMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice ?? throw new ArgumentNullException(nameof(graphicsDevice));

            this.materialBuffer = this.graphicsDevice.ResourceFactory
                .CreateDynamicConstantBufferWithData<MaterialData>(0,
                    ResourceBindingStageFlags.Pixel);

            this.unlitShaders =
                graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UnlitShaders>(SchaderCollectionStorage.PreferShared);
        }

        public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            // Differs from UnlitSolidColorMaterial only in PerformsClipping being true.
            return new PixelMaterialOptions()
            {
                FlatNormalsEnabled = false,
                PerformsClipping = true,

                ShadingModel = Core.Graphics.Lights.ShadingModel.PbrMetallic,

                NormalVector = FeatureRequirement.Required,
                WorldPosition = FeatureRequirement.Required,

                TangentSpace = FeatureRequirement.Disabled,
                TextureCoordinates = FeatureRequirement.Disabled,
                VertexColor = FeatureRequirement.Optional,

                WritesCustomDepth = false
            };
        }

        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult,
            RenderPhaseType renderPhase)
        {
            // Clip-sphere variant, chosen by whether the vertex source supplies vertex color.
            return this.unlitShaders.GetShaderClipSphere(vertexSourceResult.VertexColor);
        }

        public void Prepare(RenderLayerContext layerContext)
        {
            this.materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);
        }

        /// <summary>
        /// Empty, because only the constant buffer was bound in Prepare.
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.materialBuffer);

            this.graphicsDevice.ShaderCollectionFactory.Release(this.unlitShaders);
        }

        /// <summary>
        /// Uploaded as is, so the field order defines the layout the pixel shader reads: color
        /// first, then the sphere.
        /// </summary>
        public struct MaterialData
        {
            public SharpDX.Color4 color;

            public SharpDX.BoundingSphere boundingSphere;
        }
    }
}
