/*
 * Exposes a gradient lookup pass as a node. Given an input texture and a one-dimensional gradient
 * texture, it prepares an ApplyGradientEffect with the sampler, scale and bias. It then hands the
 * effect's Apply method to the device's command encoder and returns the effect's read view. The
 * effect is created once in the constructor, reused on every call and released in Dispose.
 */
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D11;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ApplyGradient : IDisposable
    {
        /// <summary>
        /// Kept so Apply can reach the command encoder on each call.
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;
        ApplyGradientEffect effect;

        public ApplyGradient(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            this.effect = new ApplyGradientEffect(this.graphicsDevice);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.compositing.applygradient",
            "ApplyGradientLUT",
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
            Texture1dReadView gradient,
            SamplerState samplerState,
            float scale = 1.0f,
            float bias = 0.0f
            )
        {
            // A null input yields null. A disabled node or a missing gradient passes the input
            // through untouched, so nothing is prepared or handed to the encoder in those cases.
            if (input == null) return null;

            if (!enabled) return input;
            if (gradient == null) return input;

            // Prepare runs before the delegate is handed over, because the returned view belongs
            // to the same effect object.
            this.effect.Prepare(input, gradient, samplerState, scale, bias);
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Apply Gradient LUT", this.effect.Apply);

            return this.effect.ReadView;
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
