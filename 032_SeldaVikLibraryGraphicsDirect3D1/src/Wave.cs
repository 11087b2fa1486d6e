/*
 * Exposes a wave pattern generator as a graph operator that produces a 2D texture. The constructor
 * builds one WaveGenerator for the device. Apply runs it with the requested size and settings, or,
 * when disabled, returns the view it already holds. Dispose releases the generator.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class Wave: IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused by every Apply call.
        /// </summary>
        WaveGenerator effect;

        public Wave(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            effect = new WaveGenerator(graphicsDevice);
        }

        [Metadata
        (
            "flt.library.graphics.direct3d11.compositing.generators.wave",
            "Wave",
            "Direct3D11",
            SubCategory = "Generators",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)] bool enabled,
            [Default(512)] int outputWidth,
            [Default(512)] int outputHeight,
             SeldaVik.Graphics.Direct3D11.Compositing.WaveShaders.Mode mode,
            [Default(1.0f)] SharpDX.Color4 color,
            [Default(5.0f)] float frequency,
            float offset,            
            bool soft,
            bool invert,
            bool flipY,
            [Default(1.0f)] float gamma,
            bool applyAlpha,
            bool generateMips
        )
        { 
            // Disabled calls skip generation and return the generator's current view.
            if (!enabled) { return effect.ReadView;  }
            // generateMips is the last operator input but the second argument to the generator.
            // The other inputs keep their declared order after the Size2 built from width and
            // height.
            return effect.Apply(new SharpDX.Size2(outputWidth, outputHeight), generateMips, mode, color, frequency, offset, soft, invert, flipY, gamma, applyAlpha);
        }


        public void Dispose()
        {
            // Frees the generator together with its texture; Apply must not run after this.
            effect.Dispose();
        }
    }
}
