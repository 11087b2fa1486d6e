/*
 * Node around an InvertEffect that applies a mode from InvertShaders to the input texture. The
 * result is limited by mask properties and blended by a dry/wet amount (1 by default). The Mode
 * type comes in through the static using of InvertShaders. The effect is built once, its Apply is
 * called directly on each node call, and it is disposed with the node.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.Compositing;
using static SeldaVik.Graphics.Direct3D11.Compositing.InvertShaders;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class InvertTFX : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        InvertEffect effect;

        public InvertTFX(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.effect = new InvertEffect(this.graphicsDevice);
        }

        [Metadata(
             "flt.library.graphics.direct3d11.compositing.invert",
             "Invert",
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
            // Null input returns null and a disabled node returns its input. Only when both checks
            // pass does the effect run.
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
