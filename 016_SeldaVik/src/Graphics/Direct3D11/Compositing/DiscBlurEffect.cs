/*
 * Runs a disc blur as one compositing pass. It takes the blur shaders from the device's shared
 * collection factory and sets up a CompositingEffectHolder with an extra sampler at slot 0 and a
 * Vector4 parameter buffer. Each Apply picks the plain or masked pipeline, writes the parameters
 * and dry/wet value, and queues the pass. Apply returns the holder's read view.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class DiscBlurEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private DiscBlurShaders shaders;
        private CompositingEffectHolder effectHolder;

        public DiscBlurEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // Create shader collection.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DiscBlurShaders>(() =>
            {
                return new DiscBlurShaders(this.graphicsDevice);
            });

            // This sampler is added before the holder adds its own entries, so it takes index 0
            // and the holder's mask sampler lands at index 1.
            var tableBuilder = new ResourceBindingTableBuilder()
            .AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel); 

            // Create effect base.
            this.effectHolder = new CompositingEffectHolder(this.graphicsDevice, tableBuilder, "Disc Blur", SharpDX.Utilities.SizeOf<Vector4>());
            // Bound once here because nothing in Apply changes it.
            this.effectHolder.BindingTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer);
        }

        public Texture2dReadView Apply(Texture2dReadView input, EffectUnitMaskProperties maskProperties, float width, float dryWet)
        {
            // Only Render if input is valid.
            if (input == null)
            { 
                // Nothing is queued, and callers get null back.
                return null;
            }

            this.effectHolder.SetPipelineState(this.shaders.GetPipelineState());
            // Called after the plain pipeline is set, so the masked pipeline replaces it when a
            // local mask is used.
            this.effectHolder.SetMaskProperties(maskProperties, this.shaders.GetPipelineStateMask());

            // x and y hold the input width and height in pixels, z the blur width, and w is always
            // 1. For example, a 1920×1080 input with width 8 gives (1920, 1080, 8, 1).
            Vector4 fragmentData = new Vector4(input.Size.Width, input.Size.Height, width, 1.0f);
            this.effectHolder.WriteDefaultBufferData(ref fragmentData);

            this.effectHolder.SetDryWet(dryWet);
            this.effectHolder.SetProperties(input);
            this.effectHolder.Apply(input);

            return this.effectHolder.ReadView;
        }

        public void Dispose()
        {
            // The holder is disposed before the shader collection goes back to the factory.
            this.effectHolder.Dispose();

            // This is it. Free!
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
