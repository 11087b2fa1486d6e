/*
 * Sets up one disc-blur pass. Apply selects the masked or unmasked pipeline state from a shared
 * shader collection. It then uploads four floats describing the input size and blur radius to
 * pixel-shader constant slot 0. The processor context binds the input texture and draws right
 * after Apply returns. Dispose frees the buffer and releases the shaders.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class DiscBlurEffectUnit
        : IEffectUnit
    {
        public class Properties
        {
            /// <summary>
            /// Packed as the third component of the constant buffer. Nothing here clamps it, so
            /// zero or negative values reach the shader as given.
            /// </summary>
            public float BlurSize;

            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private DiscBlurShaders shaders;
        private DynamicConstantBuffer constantBuffer;

        private EffectUnitDescriptor descriptor;

        public EffectUnitDescriptor Descriptor { get { return descriptor; } }

        public Properties EffectProperties { get; private set; }

        public DiscBlurEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                (() => new DiscBlurShaders(this.graphicsDevice), SchaderCollectionStorage.PreferShared);

            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            var graphicsContext = graphicsDevice.GraphicsContext;

            // Mask precedence matches the other units: local mask first, then the global mask if
            // the context has one, otherwise no mask.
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

            // Uses the size of the incoming texture, not the context's output size. For example, a
            // 1280x720 input with BlurSize 6 uploads (1280, 720, 6, 1); the fourth component is
            // always 1.
            Vector4 numbers = new Vector4(input.Size.Width, input.Size.Height, this.EffectProperties.BlurSize, 1.0f);
            graphicsContext.WriteConstantBuffer(constantBuffer, ref numbers);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
