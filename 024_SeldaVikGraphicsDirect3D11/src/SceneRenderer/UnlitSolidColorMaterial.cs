/*
 * Unlit solid-color material. The Color setter writes straight into a pixel-stage dynamic constant
 * buffer, and Prepare binds that buffer. GetPixelShader picks the vertex-color or plain variant
 * from a shared UnlitShaders collection. Only the buffer is bound, so Clean has nothing to undo.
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
    /// </summary>
    public class UnlitSolidColorMaterial : IDirect3D11PixelMaterial, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Holds only the color; no CPU copy is kept, so the value cannot be read back.
        /// </summary>
        private DynamicConstantBufferWithData<Color4> materialBuffer;

        private UnlitShaders unlitShaders;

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
        public UnlitSolidColorMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice ?? throw new ArgumentNullException(nameof(graphicsDevice));

            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<Color4>(0,
    ResourceBindingStageFlags.Pixel);

            this.unlitShaders =
        graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UnlitShaders>(SchaderCollectionStorage.PreferShared);
        }

        /// <summary>
        /// The options are the same for every phase. Vertex color is Optional, and whether the
        /// vertex source supplies it decides which shader variant is used.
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

        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult,
            RenderPhaseType renderPhase)
        {
            // VertexColor true selects the variant that uses per-vertex color; false selects the
            // plain one.
            return this.unlitShaders.GetShader(vertexSourceResult.VertexColor);
        }

        public void Prepare(RenderLayerContext layerContext)
        {
            this.materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);
        }

        /// <summary>
        /// Empty: nothing was bound besides the constant buffer, which is left in place.
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Frees the buffer and returns the shader collection to the factory rather than
            // disposing it.
            Utilities.SafeDispose(ref this.materialBuffer);

            this.graphicsDevice.ShaderCollectionFactory.Release(this.unlitShaders);
        }
    }
}
