/*
 * Sets up one displacement-map pass that samples a second texture alongside the input. Apply picks
 * a pipeline state by the Blend flag and by whether masking is in effect. It uploads Strength to
 * pixel constant slot 0, binds samplers to slots 0 and 2, and binds the displacement texture to
 * texture slot 1. So that the extra texture is unbound once the pass is drawn, Apply registers
 * Cleanup with the processor context, which runs it after the draw and then forgets it. Dispose
 * releases the shaders and frees the buffer.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class DisplacementMapEffectUnit
        : IEffectUnit
    {
        public class Properties
        {
            public float Strength;
            public bool Blend;
            /// <summary>
            /// Optional. When it is null, Apply falls back to the device's LinearWrap preset for
            /// sampler slot 0.
            /// </summary>
            public SamplerState TextureSampler;
            public Texture2dReadView DisplacementTexture;

            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private DisplacementMapShaders shaders;
        private DynamicConstantBuffer constantBuffer;

        private EffectUnitDescriptor descriptor;

        public EffectUnitDescriptor Descriptor { get { return descriptor; } }
        public Properties EffectProperties { get; private set; }

        public DisplacementMapEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Sized for the single float Strength written in Apply.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                (() => new DisplacementMapShaders(this.graphicsDevice), SchaderCollectionStorage.PreferShared);

            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            var graphicsContext = graphicsDevice.GraphicsContext;

            if (this.EffectProperties.MaskProperties.UseLocalMask)
            {
                processorContext.ApplyCustomMask(this.EffectProperties.MaskProperties.LocalMask);
                // The second argument selects the masked shader variant. It is true in both mask
                // branches and false only in the unmasked one.
                PipelineState pipelineState = shaders.GetPipelineState(this.EffectProperties.Blend, true);
                graphicsContext.SetPipelineState(pipelineState);
            }
            else if (processorContext.MaskTexture != null && this.EffectProperties.MaskProperties.UseMask)
            {
                PipelineState pipelineState = shaders.GetPipelineState(this.EffectProperties.Blend, true);
                graphicsContext.SetPipelineState(pipelineState);
            }
            else
            {
                PipelineState pipelineState = shaders.GetPipelineState(this.EffectProperties.Blend, false);
                graphicsContext.SetPipelineState(pipelineState);
            }

            graphicsContext.WriteConstantBuffer(constantBuffer, ref this.EffectProperties.Strength);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
            if (this.EffectProperties.TextureSampler != null)
                graphicsContext.ResourceBindings.AttachSampler(this.EffectProperties.TextureSampler, 0, ResourceBindingStageFlags.Pixel);
            else
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 
                    0, ResourceBindingStageFlags.Pixel);
            // Slot 2 always gets LinearClamp, regardless of TextureSampler.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 
                2, 
                ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.EffectProperties.DisplacementTexture, 
                1,
                ResourceBindingStageFlags.Pixel);
            // The context holds a single pending clean action, so a later registration in the same
            // pass would replace this one.
            processorContext.AppendCustomCleanTask(Cleanup);
        }

        private void Cleanup()
        {
            // Clears texture slot 1 so the displacement texture is not left bound after the pass.
            // The input on slot 0 is rebound by the context for each pass.
            graphicsDevice.GraphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            constantBuffer.Dispose();
        }
    }
}
