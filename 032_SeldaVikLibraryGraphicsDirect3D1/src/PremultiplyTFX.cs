/*
 * Node around a PremultiplyEffect with no settings of its own beyond mask properties and a dry/wet
 * amount (1 by default). It passes the input texture to the effect's Apply and returns the
 * resulting view. The effect is made in the constructor and disposed with the node.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.Compositing;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class PremultiplyTFX : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        PremultiplyEffect effect;

        public PremultiplyTFX(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.effect = new PremultiplyEffect(this.graphicsDevice);
        }

        [Metadata(
           "flt.library.graphics.direct3d11.compositing.premultiply",
           "Premultiply",
           "Direct3D11",
           SubCategory = "Compositing",
           Author = "daldetro",
           Help = ""
           )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)] bool enabled,
            Texture2dReadView input, 
            EffectUnitMaskProperties maskProperties,
            float dryWet = 1f
            )
        {
            // Null input gives null and a disabled node returns its input unchanged, so the effect
            // only runs on enabled calls that carry a texture.
            if (input == null) return null;
            if (!enabled) return input;

            return this.effect.Apply(input, maskProperties, dryWet);
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
