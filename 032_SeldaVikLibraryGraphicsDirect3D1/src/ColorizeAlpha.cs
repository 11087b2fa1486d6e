/*
 * Turns a ColorizeAlphaEffect into a node. The input texture, mask properties, a colour, two flags
 * and a dry/wet amount go straight to the effect's Apply, and the view it returns is passed on.
 * The effect lives as long as this object and is released in Dispose.
 */
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ColorizeAlpha : IDisposable
    {
        ColorizeAlphaEffect effect;

        public ColorizeAlpha(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.effect = new ColorizeAlphaEffect(graphicsDevice);
        }

        [Metadata(
           "flt.library.graphics.direct3d11.compositing.colorizealpha",
           "ColorizeAlpha",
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
            [Default(1f)] Color4 color,
            bool presetToGray,
            bool setLuminanceAsAlpha,
            float dryWet = 1f
            )
        {
            // The enabled check comes before the null check here, and both orders give the same
            // result. A disabled call with a null input returns that null input, and an enabled
            // one returns null.
            if (!enabled) return input;
            if (input == null) return null;

            return this.effect.Apply(input, maskProperties, color, presetToGray, setLuminanceAsAlpha, dryWet);
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
