/*
 * Draws line segments from an ISegmentSource as a render layer. SolidColor stores its inputs in
 * fields and returns Draw as the layer delegate. When invoked, Draw runs only if the source exists
 * and is enabled and the node is enabled. It pushes the optional render state, binds the gradient
 * texture, sampler and offset when a gradient is given, and tells the source whether a gradient is
 * used when it attaches its geometry. It then sets the world matrix, writes the color into pixel
 * constant buffer slot 0, draws, and restores state. The two constant buffers are created once and
 * rewritten on every draw.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SegmentRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;
        /// <summary>
        /// Holds one Color4 bound to pixel constant buffer slot 0 on every draw.
        /// </summary>
        private DynamicConstantBuffer colorBuffer;
        /// <summary>
        /// Holds one float bound to pixel slot 1, and only when a gradient texture is set.
        /// </summary>
        private DynamicConstantBuffer textureOffsetBuffer;
        private bool enabled;
        private RenderState renderState;
        private ISegmentSource source;
        private Texture1dReadView textureReadView;
        private SamplerState gradientSampler;
        private Matrix transform;
        private Color4 color;
        private float gradientOffset;

        public SegmentRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            textureOffsetBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.segments",
            "DrawLineSegments",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        public RenderLayerDelegate SolidColor(
            [Default(true)] bool enabled,
            RenderState renderState,
            ISegmentSource source,
            Matrix transform,
            Texture1dReadView gradientTexture,
            SamplerState gradientSampler,
            [Default(1f)] Color4 color,
            float gradientOffset            
        )
        {
            
            this.enabled = enabled;
            this.renderState = renderState;
            this.source = source;
            this.color = color;
            this.transform = transform;
            this.textureReadView= gradientTexture;
            this.gradientOffset = gradientOffset;
            this.gradientSampler = gradientSampler;
            
            // Draw reads the fields when the layer runs, so the latest SolidColor values apply.
            return Draw;
        }

        
        void Draw(RenderLayerContext layerContext)
        {
            // A missing or disabled source, or a disabled node, skips drawing and all state
            // changes.
            if(source !=null && source.Enabled && enabled )
            {
                var context = layerContext.GraphicsContext;

                // Pushed only when present and popped under the same test below, which keeps the
                // state stack balanced.
                if (renderState != null) context.PushState(renderState);

                // The presence of the gradient texture alone chooses gradient mode; the sampler is
                // optional.
                bool useGradient = textureReadView != null;
                if (useGradient)
                {
                    context.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.Pixel);
                    if(gradientSampler != null)
                    {
                        context.ResourceBindings.AttachSampler(gradientSampler, 0, ResourceBindingStageFlags.Pixel);
                    } else
                    {
                        // With no sampler given, a linear-clamp preset from the device is used.
                        context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
                    }

                    // The offset is written before binding, so the pixel shader reads this frame's
                    // value.
                    context.WriteConstantBuffer<float>(textureOffsetBuffer, ref gradientOffset);
                    context.ResourceBindings.AttachConstantBuffer(textureOffsetBuffer, 1, ResourceBindingStageFlags.Pixel);
                }


                // Passing useGradient lets the source attach geometry that suits gradient or plain
                // color drawing.
                source.Attach(layerContext,useGradient);
                
                // The world transform is set after the source attaches and before the draw.
                layerContext.SetWorldMatrix(context, ref transform);               
                context.WriteConstantBuffer<Color4>(colorBuffer, ref color);
                context.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.Pixel);
                
                source.Draw(layerContext);

                if (renderState != null) context.PopState();
            }

        }

        /// <summary>
        /// Releases bindingContext and the two constant buffers created in the constructor.
        /// </summary>
        public void Dispose()
        {
            if(bindingContext!=null)
            {
                bindingContext.Dispose();
                bindingContext = null;
            }
            if (colorBuffer != null)
            {
                colorBuffer.Dispose();
                colorBuffer = null;
            }
            if (textureOffsetBuffer != null)
            {
                textureOffsetBuffer.Dispose();
                textureOffsetBuffer = null;
            }

        }
    }
}
