/*
 * Offers two nodes, FastPixelize and FastBlur, over a single FastPixelizeOrBlurEffect. Both check
 * input and enabled the same way. Both then call the effect's Apply with the same arguments except
 * one flag: false from Pixelize and true from Blur. The amount defaults to 0 in both. Because both
 * nodes drive one effect object, any state it keeps is shared between them.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class FastPixelizerOrBlur : IDisposable
    {
        /// <summary>
        /// The one effect instance used by both node methods and disposed with this object.
        /// </summary>
        FastPixelizeOrBlurEffect pob;

        public FastPixelizerOrBlur(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.pob = new FastPixelizeOrBlurEffect(graphicsDevice);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.compositing.fastpixelize",
            "FastPixelize",
            "Direct3D11",
            SubCategory = "Compositing",
            Author = "daldetro",
            Help = ""
            )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Pixelize(
            [Default(true)] bool enabled, 
            Texture2dReadView input, 
            EffectUnitMaskProperties maskProperties,
            float amount = 0f,
            float dryWet = 1f
            )
        {
            // Null input gives null and a disabled node returns its input, before any effect work.
            if (input == null) return null;
            if (!enabled) return input;
            return this.pob.Apply(input, maskProperties, false, amount, dryWet);
        }

        [Metadata(
           "flt.library.graphics.direct3d11.compositing.fastblur",
           "FastBlur",
           "Direct3D11",
           SubCategory = "Compositing",
           Author = "daldetro",
           Help = ""
           )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Blur(
          [Default(true)] bool enabled,
          Texture2dReadView input,
          EffectUnitMaskProperties maskProperties,
          float amount = 0f,
          float dryWet = 1f
          )
        {
            if (input == null) return null;
            if (!enabled) return input;
            // Same call as Pixelize, with the flag set to true.
            return this.pob.Apply(input, maskProperties, true, amount, dryWet);
        }

        public void Dispose()
        {
            this.pob.Dispose();
        }
    }
}
