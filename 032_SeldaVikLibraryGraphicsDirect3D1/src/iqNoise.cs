/*
 * Exposes the iqNoise texture generator as a graph operator. The constructor creates one
 * iqNoiseGenerator for the device, and Apply reuses it every call. Apply either generates with the
 * given size and parameters or, when disabled, returns the view the generator already has. Dispose
 * releases the generator.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class iqNoise: IDisposable
    {
        /// <summary>
        /// Owned for this object's lifetime and disposed in Dispose.
        /// </summary>
        iqNoiseGenerator effect;

        public iqNoise(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            effect = new iqNoiseGenerator(graphicsDevice);
        }

        [Metadata
        (
            "flt.library.graphics.direct3d11.compositing.generators.iqnoise",
            "iqNoise",
            "Direct3D11",
            SubCategory = "Generators",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply
        (
            [Default(true)] bool enabled,
            [Default(512)] int outputWidth,
            [Default(512)] int outputHeight,
            [Default(5.0f)] Vector2 frequency,
            Vector2 offset,
            [Default(1.0f)] float strength,
            [Default(1.0f)] float power,            
            float valueOffset,
            bool ridge,
            bool floatingPoint = false, 
            bool generateMips = false
        )
        { 
            // Disabled calls do no GPU work and return the current view.
            if (!enabled) { return effect.ReadView;  }
            // Unlike the other generators here, generateMips stays last. Every input follows the
            // Size2 in its declared order, ending with floatingPoint and generateMips.
            return effect.Apply(new SharpDX.Size2(outputWidth, outputHeight), frequency, offset, strength, power, valueOffset, ridge, floatingPoint, generateMips);
        }


        public void Dispose()
        {
            // After this the generator and its output view are released, so Apply must not be
            // called again.
            effect.Dispose();
        }
    }
}
