/*
 * Sets up one colorize-alpha pass. Apply picks a pipeline state from a shared shader collection,
 * keyed by the PreGray and SetLuminanceAsAlpha flags plus the masking case. It then uploads the
 * tint Color into pixel-shader constant slot 0. The processor context calls Apply just before
 * binding the input texture and drawing, so the only texture touched here is an optional local
 * mask. Dispose frees the constant buffer and releases the shader collection to its factory.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class ColorizeAlphaEffectUnit
        : IEffectUnit
    {
        /// <summary>
        /// Read fresh on every Apply, so changing a flag switches the shader variant on the next
        /// pass.
        /// </summary>
        public class Properties
        {
            public bool PreGray;
            public bool SetLuminanceAsAlpha;
            public Color4 Color;

            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private ColorizeAlphaShaders shaders;
        private DynamicConstantBuffer constantBuffer;

        private EffectUnitDescriptor descriptor;

        public EffectUnitDescriptor Descriptor { get { return descriptor; } }

        public Properties EffectProperties { get; private set; }

        public ColorizeAlphaEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // The buffer is sized for the Color4 that is written into it in Apply.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                (() => new ColorizeAlphaShaders(this.graphicsDevice), SchaderCollectionStorage.PreferShared);

            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }

        public void Apply(IEffectProcessorContext processorContext,  Texture2dReadView input)
        {
            var graphicsContext = graphicsDevice.GraphicsContext;

            // Local mask first: ApplyCustomMask binds LocalMask over the global mask slot, and the
            // context restores the global mask after the pass.
            if (this.EffectProperties.MaskProperties.UseLocalMask)
            {
                processorContext.ApplyCustomMask(this.EffectProperties.MaskProperties.LocalMask);
                PipelineState pipelineState = shaders.GetPipelineStateMask(this.EffectProperties.PreGray, this.EffectProperties.SetLuminanceAsAlpha);
                graphicsContext.SetPipelineState(pipelineState);
            }
            else if (processorContext.MaskTexture != null && this.EffectProperties.MaskProperties.UseMask)
            {
                // The global mask is used only when the context has one and UseMask is set. A
                // missing MaskTexture silently drops to the unmasked variant.
                PipelineState pipelineState = shaders.GetPipelineStateMask(this.EffectProperties.PreGray, this.EffectProperties.SetLuminanceAsAlpha);
                graphicsContext.SetPipelineState(pipelineState);
            }
            else
            {
                PipelineState pipelineState = shaders.GetPipelineState(this.EffectProperties.PreGray, this.EffectProperties.SetLuminanceAsAlpha);
                graphicsContext.SetPipelineState(pipelineState);
            }

            // Color is a field of a class instance, so it can be passed by ref straight to the
            // upload without a temporary copy.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref this.EffectProperties.Color);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
