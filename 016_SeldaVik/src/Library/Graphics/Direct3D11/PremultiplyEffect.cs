/*
 * Runs the premultiply shader collection over an input texture through a compositing effect
 * holder, with mask and dry/wet support. Apply takes the plain pipeline state (false) and the mask
 * variant (true) from the collection. It then configures the holder, applies it to the input and
 * returns the holder's read view.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class PremultiplyEffect : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        private PremultiplyShaders shaders;

        private CompositingEffectHolder effectHolder;

        public PremultiplyEffect(Direct3D11GraphicsDevice graphicsDevice)

        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new PremultiplyShaders(this.graphicsDevice);
            });

            ResourceBindingTableBuilder builder = new ResourceBindingTableBuilder();

            // No constant data is uploaded, so the builder stays empty and the data size is 0.
            effectHolder = new CompositingEffectHolder(this.graphicsDevice, builder, "Premultiply", 0);
        }




        public Texture2dReadView Apply(Texture2dReadView input, SeldaVik.Graphics.Direct3D11.Compositing.EffectUnitMaskProperties maskProperties,
            float dryWet)
        {
            // A null input returns null without configuring or running the holder.
            if (input == null)
                return null;

            PipelineState ps = shaders.GetPipelineState(false);
            effectHolder.SetPipelineState(ps);

            // Unlike Invert and Normalize there is no mode; the boolean alone selects the mask
            // variant.
            effectHolder.SetMaskProperties(maskProperties, shaders.GetPipelineState(true));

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
