/*
 * Node around a NormalizeEffect, shaped like the invert node. The input, mask properties, a Mode
 * from NormalizeShaders and a dry/wet amount go to the effect's Apply, whose view is returned.
 * NormalizeShaders is brought in by the static using. The effect is created with the node and
 * disposed with it.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.Compositing;
using static SeldaVik.Graphics.Direct3D11.Compositing.NormalizeShaders;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class NormalizeTFX : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        NormalizeEffect effect;

        public NormalizeTFX(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.effect = new NormalizeEffect(this.graphicsDevice);
        }

        [Metadata(
             "flt.library.graphics.direct3d11.compositing.normalize",
             "Normalize",
             "Direct3D11",
             SubCategory = "Compositing",
             Author = "daldetro",
             Help = ""
             )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply
            (
            [Default(true)] bool enabled,
            Texture2dReadView input,
            EffectUnitMaskProperties maskProperties,
            Mode mode,
            float dryWet = 1f
            )
        {
            // A null input returns null. A disabled node passes its input through without running
            // the effect, so the mode and mask values have no influence then.
            if (input == null) return null;
            if (!enabled) return input;
            return this.effect.Apply(input, maskProperties, mode, dryWet);
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
