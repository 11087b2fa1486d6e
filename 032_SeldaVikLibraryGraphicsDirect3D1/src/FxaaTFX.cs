/*
 * Node that prepares an FxaaEffect with the input, a quality level (Medium by default) and an
 * alpha flag. It hands the effect's Apply to the device's command encoder under the label "Fxaa"
 * and returns the effect's read view. The effect is created with the node and disposed with it.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.Compositing;
using static SeldaVik.Graphics.Direct3D11.Compositing.FxaaShaders;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class FxaaTFX : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        FxaaEffect effect;

        public FxaaTFX(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.effect = new FxaaEffect(this.graphicsDevice);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.compositing.fxaa",
            "Fxaa",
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
            FxaaQuality quality = FxaaQuality.Medium,
            bool preserveAlpha = true
            ) 
        {
            // A null input returns null and a disabled node returns the input, so nothing is
            // prepared or handed to the encoder.
            if (input == null) return null;
            if (!enabled) return input;

            // Prepare comes first so the effect holds this call's settings when its Apply is
            // passed on.
            this.effect.Prepare(input, quality, preserveAlpha);
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Fxaa", this.effect.Apply);

            return this.effect.ReadView;
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
