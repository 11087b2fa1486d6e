/*
 * Pixelates or blurs an image in two steps. It first copies the input into a texture with a full
 * mip chain, then runs one compositing pass that samples those mips. Apply queues the two commands
 * in order. The mip pass reads the input, and the effect pass takes the mip texture as its input.
 * The single float amount goes into the holder's parameter buffer. The blur flag only switches the
 * sampler between linear and point filtering; the shader stays the same.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class FastPixelizeOrBlurEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private FastPixelizeOrBlurShaders shaders;
        private MipRenderer mipRenderer;
        private CompositingEffectHolder effectHolder;

        public FastPixelizeOrBlurEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // Create shader collection.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FastPixelizeOrBlurShaders>(() =>
            {
                return new FastPixelizeOrBlurShaders(this.graphicsDevice);
            });

            // Owns the mip texture, which is reused across calls while the input size stays the
            // same.
            this.mipRenderer = new MipRenderer(this.graphicsDevice);

            // Unlike DiscBlurEffect, sampler 0 is not bound here; Apply sets it every time
            // according to the blur flag.
            var tableBuilder = new ResourceBindingTableBuilder()
            .AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel);

            // Create effect base.
            this.effectHolder = new CompositingEffectHolder(this.graphicsDevice, tableBuilder, "PixelizeBlur", SharpDX.Utilities.SizeOf<float>());
        }

        public Texture2dReadView Apply(Texture2dReadView input, EffectUnitMaskProperties maskProperties, bool blur, float amount, float dryWet)
        {
            // Only Render if input is valid.
            if (input == null)
            { 
                return null;
            }

            // This call can recreate the mip target when the input size changes, so Result is read
            // only after it.
            this.mipRenderer.SetProperties(input);
            // Wrapped as a command so that the mip pass runs in encoder order ahead of the effect
            // pass pushed below, instead of immediately as MipRenderer.Apply would.
            var generateMipsCommand = new GraphicsCommand()
            {
                Id = Guid.Empty,
                Name = "Generate Mips",
                Task = this.mipRenderer.Process
            };
            this.graphicsDevice.CommandEncoder.PushCommand(ref generateMipsCommand);

            this.effectHolder.SetPipelineState(shaders.GetPipelineState());
            this.effectHolder.SetMaskProperties(maskProperties, this.shaders.GetPipelineStateMask());

            if (blur)
            {
                // Linear filtering blends neighbouring mip texels into a smooth blur; point
                // filtering below keeps hard-edged blocks.
                this.effectHolder.BindingTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer);
            }
            else
            {
                this.effectHolder.BindingTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp).NativePointer);
            }

            // amount fills the four-byte parameter buffer sized in the constructor.
            this.effectHolder.WriteDefaultBufferData(ref amount);
            this.effectHolder.SetDryWet(dryWet);
            // The output size follows the mip texture, which matches the input because no size was
            // passed to SetProperties.
            this.effectHolder.SetProperties(this.mipRenderer.Result);
            this.effectHolder.Apply(this.mipRenderer.Result);

            return this.effectHolder.ReadView;
        }

        public void Dispose()
        {
            // The mip renderer and holder are disposed before the shader collection is released.
            this.mipRenderer.Dispose();
            this.effectHolder.Dispose();

            // This is it. Free!
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
