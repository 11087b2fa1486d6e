/*
 * Draws a spread of geometries, each with its own world matrix, color, texture and texture
 * transform, through one textured pipeline. SolidColor stores the spreads and returns a command
 * bound to Draw. Draw binds the shared constant buffers and the sampler once, then for each item
 * uploads that item's values and draws it. The color buffer feeds the pixel stage and the
 * texture-transform buffer feeds the vertex stage, both at slot 0 of their stage.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;

using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class TexturedSpreadLayer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        GeometryBindingContext bindingContext;

        TexturedShaders shaders;
        PipelineState pipeline;

        /// <summary>
        /// Holds one matrix per draw: the item's texture transform after tiling and transposition.
        /// </summary>
        DynamicConstantBuffer ttBuffer;
        /// <summary>
        /// Holds the item's color, with its alpha scaled by the layer opacity.
        /// </summary>
        DynamicConstantBuffer colorBuffer;

        RenderState renderState;
        SamplerState samplerState;

        Spread<Geometry> geometry;
        Spread<Matrix> transform;
        Spread<Matrix> textureTransform;

        Spread<Texture2dReadView> textureReadView;
        Spread<Color4> color;

        public TexturedSpreadLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturedShaders>(SchaderCollectionStorage.PreferIsolated);
            this.pipeline = this.shaders.GetPipelineState_Sample_Transform_UV(out this.bindingContext);

            this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            this.ttBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.drawtexturedspread", "DrawTexturedArray", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(RenderState renderState,
                                          Spread<Geometry> geometry, Spread<Matrix> transform, Spread<Matrix> textureTransform, Spread<Texture2dReadView> textureView, SamplerState samplerState,
                                          [Default(1.0f)] Spread<Color4> color)
        {
            this.renderState = renderState;
            this.geometry = geometry;
            this.color = color;
            this.samplerState = samplerState;
            this.textureReadView = textureView;
            this.transform = transform;
            this.textureTransform = textureTransform;

            return RenderLayerItem.Command("Draw Textured Array", this.Draw);
        }


        void Draw(RenderLayerContext layerContext)
        {
            // The loop count is the largest of the geometry, color, texture and transform spreads;
            // textureTransform does not enter this count.
            var maxCount = SpreadUtilities.SpreadMax(this.geometry, this.color, this.textureReadView, this.transform);

            var context = layerContext.GraphicsContext;
            context.ResourceBindings.AttachConstantBuffer(this.ttBuffer, 0, ResourceBindingStageFlags.Vertex);

            context.ResourceBindings.AttachConstantBuffer(this.colorBuffer, 0, ResourceBindingStageFlags.Pixel);
            // Without a sampler input, the device's linear-clamp preset is bound, so sampling
            // always has a defined state.
            if (this.samplerState != null)
            {
                context.ResourceBindings.AttachSampler(this.samplerState, 0, ResourceBindingStageFlags.Pixel);
            }
            else
            {
                context.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
            }

            for (int i = 0; i < maxCount; i++)
            {
                // Null entries are skipped, and so are geometries that fail to attach with this
                // binding context.
                if ((this.geometry[i] != null) && context.TryAttachGeometry(this.geometry[i], this.bindingContext))
                {
                    // Here the render state is pushed and popped around each item, not once around
                    // the loop.
                    if (this.renderState != null)
                        context.PushState(this.renderState);
                    context.SetPipelineState(this.pipeline);

                    var transformMatrix = this.transform[i];
                    layerContext.SetWorldMatrix(context, ref transformMatrix);

                    var color = this.color[i];
                    // The item's alpha is multiplied by the layer opacity, so alpha 0.8 at opacity
                    // 0.5 is written as 0.4.
                    color.Alpha *= layerContext.Opacity;
                    context.WriteConstantBuffer(this.colorBuffer, ref color);

                    var textureTransform = this.textureTransform[i];
                    // Tiling is applied to the item's texture transform. The result is then
                    // transposed before upload, as usual when a SharpDX row-major matrix is read
                    // through HLSL's default column-major constant packing.
                    TextureTiling.ApplyToMatrix(ref textureTransform);
                    textureTransform.Transpose();

                    context.WriteConstantBuffer(this.ttBuffer, ref textureTransform);

                    // The texture is bound per item at pixel slot 0, replacing the previous item's
                    // texture.
                    context.ResourceBindings.AttachTextureReadView(this.textureReadView[i], 0, ResourceBindingStageFlags.Pixel);
                    geometry[i].Draw(context);

                    if (renderState != null)
                        context.PopState();
                }
            }
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);

            SeldaVik.Core.Utilities.SafeDispose(ref this.ttBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.colorBuffer);
        }
    }
}
