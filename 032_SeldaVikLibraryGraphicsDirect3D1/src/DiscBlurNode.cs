/*
 * Node around a DiscBlurEffect that runs on the input texture with a width (2 by default), mask
 * properties and a dry/wet blend. The effect is built once from the device, reused on every Apply
 * and disposed with the node.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DiscBlurNode : IDisposable
    {
        DiscBlurEffect effect;

        public DiscBlurNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if(graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.effect = new DiscBlurEffect(graphicsDevice);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.compositing.discblur",
            "DiscBlur",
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
            float width = 2f,
            float dryWet = 1f
            )
        {
            // A null input returns null and a disabled node returns its input. Only otherwise does
            // the effect run.
            if(input == null) return null;
            if (!enabled) return input;
            return this.effect.Apply(input, maskProperties, width, dryWet);
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
