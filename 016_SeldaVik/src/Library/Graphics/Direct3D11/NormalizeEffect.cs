/*
 * Runs a shader chosen by a NormalizeShaders.Mode over an input texture through a compositing
 * effect holder, with mask and dry/wet support. Apply picks the normal pipeline state for the mode
 * and, by passing true, the mask variant of the same mode. It then configures the holder, applies
 * it to the input and returns the holder's read view.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class NormalizeEffect : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        private NormalizeShaders shaders;

        private CompositingEffectHolder effectHolder;

        public NormalizeEffect(Direct3D11GraphicsDevice graphicsDevice)

        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new NormalizeShaders(this.graphicsDevice);
            });

            ResourceBindingTableBuilder builder = new ResourceBindingTableBuilder();

            // No constant data is uploaded, so the builder stays empty and the data size is 0.
            effectHolder = new CompositingEffectHolder(this.graphicsDevice, builder, "Normalize", 0);
        }




        public Texture2dReadView Apply(Texture2dReadView input, SeldaVik.Graphics.Direct3D11.Compositing.EffectUnitMaskProperties maskProperties,
            NormalizeShaders.Mode mode, float dryWet)
        {
            // A null input returns null without configuring or running the holder.
            if (input == null)
                return null;

            PipelineState ps = shaders.GetPipelineState(mode, false);
            effectHolder.SetPipelineState(ps);

            // The mask pipeline uses the same mode as the main one, so both always match.
            effectHolder.SetMaskProperties(maskProperties, shaders.GetPipelineState(mode, true));

            effectHolder.SetDryWet(dryWet);

            effectHolder.SetProperties(input);

            effectHolder.Apply(input);

            return effectHolder.ReadView;
        }


        public void Dispose()

        {
            effectHolder.Dispose();
            // The shader collection goes back to the factory that created it, after the holder is
            // disposed.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
