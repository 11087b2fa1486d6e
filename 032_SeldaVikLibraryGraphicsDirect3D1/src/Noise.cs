/*
 * Exposes a noise texture generator as a graph operator. The constructor creates one
 * NoiseGenerator for the device and keeps it for the lifetime of this object. Apply either runs
 * the generator with its inputs and returns the resulting view, or returns the view the generator
 * already holds. Dispose releases the generator.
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
    public class Noise: IDisposable
    {
        /// <summary>
        /// The only generator instance; every Apply call reuses it, whether enabled or not.
        /// </summary>
        NoiseGenerator effect;

        public Noise(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                // Checked here so a missing device fails at construction rather than inside the
                // generator.
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            effect = new NoiseGenerator(graphicsDevice);
        }

        [Metadata
        (
            "flt.library.graphics.direct3d11.compositing.generators.noises",
            "Noises",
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
            bool generateMips,
            NoiseGenerator.OutputType outputType,
            bool floatingPoint,  
            SeldaVik.Graphics.Direct3D11.Compositing.NoisesShaders.Mode mode,
            [Default(1.0f)] SharpDX.Color4 color,
            SharpDX.Vector3 offset,
            [Default(4.0f)] SharpDX.Vector3 frequency,
            [Default(2.0f)] float lacunarity,
            [Default(0.5f)] float persistence,
            [Default(4)] int octaves,
            int initialSeed,
            NoiseGenerator.Interpolation interpolation,
            [Default(1.0f)] float gamma,
            bool ridge,
            float bias,
            [Default(1.0f)] float scale,
            [Default(0.001f)] float epsilon            
        )
        { 
            // When disabled, the generator does not run. Its current ReadView is returned so
            // downstream nodes still get a texture view.
            if (!enabled) { return effect.ReadView;  }
            // Width and height are packed into one Size2. generateMips moves ahead of outputType.
            // The remaining inputs pass through in the order they are declared, from floatingPoint
            // to epsilon.
            return effect.Apply(new SharpDX.Size2(outputWidth, outputHeight), generateMips, outputType, floatingPoint, mode, color, offset, frequency, lacunarity, persistence, octaves, initialSeed, interpolation, gamma, ridge, bias, scale, epsilon);
        }


        public void Dispose()
        {
            // Releases the generator created in the constructor; Apply must not be called
            // afterwards.
            effect.Dispose();
        }
    }
}
