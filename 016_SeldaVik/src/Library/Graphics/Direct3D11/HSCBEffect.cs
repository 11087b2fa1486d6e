/*
 * Applies a shader adjustment driven by four scalars (hue, saturation, contrast and brightness) to
 * an input texture. It works through a compositing effect holder with mask and dry/wet support.
 * Apply copies the scalars into a struct reused across calls. It then configures the holder in
 * sequence with the normal and mask pipeline states, the buffer data, dry/wet and the input.
 * Finally it runs the holder and returns its read view.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SharpDX.DXGI;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class HSCBEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private HSCBShader shaders;
        private CompositingEffectHolder effectHolder;
        private HSCBShader.cbuffer cbuffer;


        public HSCBEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new HSCBShader(this.graphicsDevice);
            });

            ResourceBindingTableBuilder builder = new ResourceBindingTableBuilder();

            // The last argument is the byte size of HSCBShader.cbuffer, giving the holder room for
            // the data later written by WriteDefaultBufferData.
            effectHolder = new CompositingEffectHolder(this.graphicsDevice, builder, "Hscb", Utilities.SizeOf<HSCBShader.cbuffer>());
        }

        public Texture2dReadView Apply(Texture2dReadView input, SeldaVik.Graphics.Direct3D11.Compositing.EffectUnitMaskProperties maskProperties,
            float hue, float saturation, float contrast, float brightness, float drywet)
        {
            // A null input returns null without touching the holder or the stored struct.
            if (input == null)
                return null;

            cbuffer.brightness = brightness;
            cbuffer.contrast = contrast;
            cbuffer.hueShift = hue;
            cbuffer.saturation = saturation;

            PipelineState pipelineState = shaders.GetPipelineState();
            effectHolder.SetPipelineState(pipelineState);
            effectHolder.SetMaskProperties(maskProperties, shaders.GetPipelineStateMask());
            // The struct is written after both pipeline states are set and before the input is
            // applied.
            effectHolder.WriteDefaultBufferData(ref cbuffer);
            effectHolder.SetDryWet(drywet);
            effectHolder.SetProperties(input);
            effectHolder.Apply(input);

            return effectHolder.ReadView;
        }


        public void Dispose()

        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            
            effectHolder.Dispose();
        }
    }
}
