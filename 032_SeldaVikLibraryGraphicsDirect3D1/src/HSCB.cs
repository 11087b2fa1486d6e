/*
 * Node around an HSCBEffect that takes hue, saturation, brightness and contrast values for the
 * input texture, under mask properties and a dry/wet blend. It returns the view the effect's Apply
 * gives back. Defaults are saturation 1, brightness 0, contrast 1 and dryWet 1, while hue has
 * none.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class HSCB : IDisposable
    {
        HSCBEffect effect;

        public HSCB(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.effect = new HSCBEffect(graphicsDevice);
        }

        [Metadata(
           "flt.library.graphics.direct3d11.compositing.hscb",
           "HSCB",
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
            float hue,
            float saturation = 1f,
            float brightness = 0f,
            float contrast = 1f,
            float dryWet = 1f
            )
        {
            // Null input gives null and a disabled node returns its input, so the effect runs only
            // when both checks pass.
            if (input == null) return null;
            if (!enabled) return input;

            // Contrast is passed ahead of brightness here, the reverse of this method's own
            // parameter order. Check the effect's parameter order before changing either list.
            return this.effect.Apply(input, maskProperties, hue, saturation, contrast, brightness, dryWet);
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
