/*
 * Exposes a checkerboard generator as a graph operator that renders a 2D texture. One
 * CheckerboardGenerator is created per instance in the constructor, every Apply call reuses it,
 * and Dispose frees it.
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
    public class Checkerboard: IDisposable
    {
        /// <summary>
        /// Single generator owned by this object; its ReadView is also what a disabled Apply
        /// returns.
        /// </summary>
        CheckerboardGenerator effect;

        public Checkerboard(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            effect = new CheckerboardGenerator(graphicsDevice);
        }

        [Metadata
        (
            "flt.library.graphics.direct3d11.compositing.generators.checkerboard",
            "Checkerboard",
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
            [Default(new float[] { 0f, 0f, 0f, 1f })] SharpDX.Color4 color1,
            [Default(1f)] SharpDX.Color4 color2,
            int x = 16,
            int y = 16,
            bool generateMips = false
        )
        { 
            // When disabled, returns the generator's existing view without rendering again.
            if (!enabled) { return effect.ReadView;  }
            // Width and height become one Size2. generateMips moves to second position, and the
            // two colours and the x and y inputs (both default 16) follow in their declared order.
            return effect.Apply(new SharpDX.Size2(outputWidth, outputHeight), generateMips, color1, color2, x, y);
        }


        public void Dispose()
        {
            // Releases the generator; the view handed out by Apply should not be used after this.
            effect.Dispose();
        }
    }
}
