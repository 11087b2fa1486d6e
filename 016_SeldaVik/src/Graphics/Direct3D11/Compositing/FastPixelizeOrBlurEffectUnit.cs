/*
 * Sets up one pass that either pixelizes or blurs using the input's mip chain. Its descriptor asks
 * for a mip chain, so the processor context runs the mip renderer first and Apply receives that
 * result. Apply picks the masked or unmasked pipeline state and uploads the scaled amount and
 * DryWet to pixel constant slot 0. It then binds a linear sampler for blur or a point sampler for
 * pixelize. Dispose frees the buffer and releases the shaders.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class FastPixelizeOrBlurEffectUnit
        : IEffectUnit
    {
        public class Properties
        {
            public bool Blur;
            public float Amount;
            /// <summary>
            /// Uploaded with Amount for this unit's own shader. It is separate from the
            /// context-wide dry/wet value in slot 10.
            /// </summary>
            public float DryWet;

            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private FastPixelizeOrBlurShaders shaders;
        private DynamicConstantBuffer constantBuffer;

        private EffectUnitDescriptor descriptor;

        public EffectUnitDescriptor Descriptor { get { return descriptor; } }
        public Properties EffectProperties { get; private set; }

        public FastPixelizeOrBlurEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                (() => new FastPixelizeOrBlurShaders(this.graphicsDevice), SchaderCollectionStorage.PreferShared);

            // RequiresMipChain makes the context replace the input with a mip-chained copy before
            // calling Apply.
            this.descriptor = new EffectUnitDescriptor() { RequiresMipChain = true };
            this.EffectProperties = new Properties();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            Direct3D11GraphicsContext graphicsContext = this.graphicsDevice.GraphicsContext;

            // Local mask first, then the global mask only if the context has one and UseMask is
            // set.
            if (this.EffectProperties.MaskProperties.UseLocalMask)
            {
                processorContext.ApplyCustomMask(this.EffectProperties.MaskProperties.LocalMask);
                PipelineState pipelineState = shaders.GetPipelineStateMask();
                graphicsContext.SetPipelineState(pipelineState);
            }
            else if (processorContext.MaskTexture != null && this.EffectProperties.MaskProperties.UseMask)
            {
                PipelineState pipelineState = shaders.GetPipelineStateMask();
                graphicsContext.SetPipelineState(pipelineState);
            }
            else
            {
                PipelineState pipelineState = shaders.GetPipelineState();
                graphicsContext.SetPipelineState(pipelineState);
            }

            // Amount is scaled by the input's mip count; for example, Amount 0.5 on a 10-level
            // chain uploads 5. DryWet is the second component.
            Vector2 pixelSize = new Vector2(this.EffectProperties.Amount * input.MipLevels, this.EffectProperties.DryWet);
            graphicsContext.WriteConstantBuffer(constantBuffer, ref pixelSize);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            // Linear filtering blends neighbouring texels for a smooth result, while point
            // sampling picks single texels and gives blocky pixels.
            if (this.EffectProperties.Blur)
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
            else
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
        }
        public void Dispose()
        {
            this.constantBuffer.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
