/*
 * Draws one geometry with the TexturedShaders Load pipeline, passing a tint color and an integer
 * pixel offset to the pixel shader. SolidColor caches its inputs and returns a command bound to
 * Draw. Draw pushes the optional render state, sets the pipeline and world matrix, and packs color
 * and offsets into one constant buffer. It then binds the texture, buffer and sampler to pixel
 * slot 0, draws and pops the state. Dispose releases the shader collection and the buffer.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using SeldaVik.Core.Collections;
    using SharpDX;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics;
    using SharpDX.Direct3D11;
    using Core.Graphics;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using Core.Attributes;
    using Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11.Algorithms;
    using SharpDX.DXGI;
    using Core;

    [ServiceImporter]
    public class TexturedPixelLayer : IDisposable
    {
        public TexturedPixelLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturedShaders>();
            this.pipeline = this.shaders.GetPipelineState_Load(out this.bindingContext);
            // The buffer is sized for the private cbuffer struct, because color and offsets are
            // uploaded together.
            this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.drawtexturedload", "DrawTexturedPixel", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            Geometry geometry,
            Matrix transform,
            Texture2dReadView textureView,
            SamplerState samplerState,

            [Default(1.0f)]
            Color4 color,
            int offsetX,
            int offsetY
            )
        {
            // These are only stored; Draw reads them when the command runs.
            this.renderState = renderState;
            this.geometry = geometry;
            this.color = color;
            this.textureReadView = textureView;
            this.transform = transform;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.samplerState = samplerState;

            return RenderLayerItem.Command(
                "Draw Textured Screen Space",
                 Draw
                );
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // Without geometry, or when it fails to attach, nothing is pushed or drawn.
            if (this.geometry != null)
            {
                Direct3D11GraphicsContext context = layerContext.GraphicsContext;
                if (context.TryAttachGeometry(this.geometry, bindingContext))
                {
                    if (this.renderState != null)
                    {
                        context.PushState(this.renderState);
                    }

                    context.SetPipelineState(pipeline);

                    Matrix worldTransform = transform;
                    layerContext.SetWorldMatrix(context, ref worldTransform);

                    // The struct is built fresh on every draw: alpha is scaled by the layer
                    // opacity and the offsets are copied unchanged. For example, alpha 1 at
                    // opacity 0.25 with offsets 3 and 4 uploads alpha 0.25, ox 3, oy 4.
                    cbuffer temp = new cbuffer();
                    temp.color = this.color;
                    temp.color.Alpha *= layerContext.Opacity;
                    temp.ox = this.offsetX;
                    temp.oy = this.offsetY;
                    context.WriteConstantBuffer<cbuffer>(this.colorBuffer, ref temp);

                    // The texture, the constant buffer and the sampler each go to slot 0 of the
                    // pixel stage.
                    context.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.Pixel);
                    context.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.Pixel);

                    // Falls back to the device's LinearWrap preset when no sampler is given.
                    if (this.samplerState != null)
                    {
                        context.ResourceBindings.AttachSampler(this.samplerState, 0, ResourceBindingStageFlags.Pixel);
                        
                    }
                    else
                    {
                        context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);
                    }


                    // The draw runs with the pushed render state still active; it is popped only
                    // afterwards.
                    this.geometry.Draw(context);

                    if (this.renderState != null)
                    {
                        context.PopState();
                    }

                }
            }
        }

        #region Disposing
        public void Dispose()
        {
            // Releases the shader collection and disposes the constant buffer.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref this.colorBuffer);
        }
        #endregion

        /// <summary>
        /// Its field order and sizes form the bytes written to the constant buffer, so it must
        /// match the shader's constant buffer layout: a Color4 followed by two ints.
        /// </summary>
        struct cbuffer
        {
            public Color4 color;
            public int ox;
            public int oy;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;

        private PipelineState pipeline;
        private DynamicConstantBuffer colorBuffer;
        private TexturedShaders shaders;

        private RenderState renderState;
        private Geometry geometry;
        private SamplerState samplerState;
        private Matrix transform;
        private int offsetX;
        private int offsetY;
        private Texture2dReadView textureReadView;
        private Color4 color;
    }
}
