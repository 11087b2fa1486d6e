using System;
using System.Linq;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Renders line segments from a segment source with an optional extruder
    /// </summary>
    public class LineSegmentRenderer : IDisposable
    {
        /// <summary>
        /// Renderer graphics device
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Constat buffer for color
        /// </summary>
        DynamicConstantBuffer colorBuffer;

        /// <summary>
        /// Constant buffer for texture offset
        /// </summary>
        DynamicConstantBuffer textureOffsetBuffer;

        /// <summary>
        /// Pixel shader collection
        /// </summary>
        LineSegmentPixelShaders pixelShaders;

        #region Rendering related parametrs

        /// <summary>
        /// Transform matrix applied by shader
        /// </summary>
        public Matrix transform;

        /// <summary>
        /// Constant color used in shader
        /// </summary>
        public Color4 color;

        /// <summary>
        /// Texture 1d offset. Default is 0.0f
        /// </summary>
        public float gradientOffset;

        /// <summary>
        /// 1d Texture that contains gradient for renering
        /// </summary>
        public Texture1dReadView textureReadView;

        /// <summary>
        /// 1d texture gradient sampler
        /// </summary>
        public SamplerState gradientSampler;

        #endregion

        /// <summary>
        /// Creates the color and gradient offset constant buffers and acquires the pixel shader
        /// collection; Dispose releases all three.
        /// </summary>
        public LineSegmentRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            textureOffsetBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();

            // The collection comes from the device factory, so it must be handed back through the
            // same factory rather than disposed directly.
            pixelShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LineSegmentPixelShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref colorBuffer);
            Utilities.SafeDispose(ref textureOffsetBuffer);

            graphicsDevice.ShaderCollectionFactory.Release(pixelShaders);
        }

        /// <summary>
        /// Disabled or null sources draw nothing and leave the context state untouched.
        /// </summary>
        public void Draw(LayerRenderer.RenderLayerContext layerContext, ISegmentSource source, ISegmentExtruder extruder, RenderState renderState)
        {
            if (source == null || source.Enabled == false)
            {
                return;
            }

            var context = layerContext.GraphicsContext;

            // Save current rendering context
            if (renderState != null)
            {
                // The optional render state is pushed here and popped at the end, so every path
                // after this point must reach the pop.
                context.PushState(renderState);
            }

            var sourceConfig = source.Options;

            // Options are built fresh per draw so no variant selection carries over between calls.
            var renderConfig = new LineSegmentRendererOptions();

            // A gradient texture turns on texture coordinate generation and chooses one of the two
            // gradient pixel shaders.
            renderConfig.GenerateTexCoord = textureReadView != null;

            // Extruder generation shader
            if (extruder != null)
            {
                // The extruder may change both option sets before the pixel shader is picked, so
                // it runs first.
                renderConfig.ExtrudeGeometryShader = extruder.GetShader(ref renderConfig, ref sourceConfig);
            }

            // Pixel shader select
            if (renderConfig.GenerateTexCoord && sourceConfig.EnableColor)
            {
                renderConfig.PixelShader = pixelShaders.PositionColorGradient();
            }
            else if (renderConfig.GenerateTexCoord)
            {
                renderConfig.PixelShader = pixelShaders.PositionGradient();
            }
            else if (sourceConfig.EnableColor)
            {
                renderConfig.PixelShader = pixelShaders.PositionColor();
            }
            else
            {
                renderConfig.PixelShader = pixelShaders.PositionOnly();
            }

            // Gradient resources use pixel shader slots: texture 0, sampler 0 and constant buffer
            // 1. Slot 0 is kept for the color buffer.
            if (renderConfig.GenerateTexCoord)
            {
                context.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.Pixel);
            
                // Use separate sampler state if configured otherwise use default
                if (gradientSampler != null)
                {
                    context.ResourceBindings.AttachSampler(gradientSampler, 0, ResourceBindingStageFlags.Pixel);
                }
                else
                {
                    context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
                }

                // Render offset constant buffer
                context.WriteConstantBuffer(textureOffsetBuffer, ref gradientOffset);
                // The offset is written before binding so the shader reads this draw's value.
                context.ResourceBindings.AttachConstantBuffer(textureOffsetBuffer, 1, ResourceBindingStageFlags.Pixel);
            }

            // Source pass
            source.Attach(layerContext, ref renderConfig);

            // Extruder
            if (extruder != null)
            {
                extruder.Attach(layerContext.GraphicsContext);
            }

            // Attach world matrix
            layerContext.SetWorldMatrix(context, ref transform);

            // Color constant
            context.WriteConstantBuffer(colorBuffer, ref color);
            // Color is always bound at slot 0, also for the gradient shaders.
            context.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.Pixel);

            // Draw source
            source.Draw(layerContext);

            // Detach dynamic geometry processor
            if (extruder != null)
            {
                // Detach comes after the draw so the extruding geometry shader is active
                // throughout the draw.
                extruder.Detach(layerContext.GraphicsContext);
            }

            if (renderState != null)
            {
                context.PopState();
            }
        }
    }
}
