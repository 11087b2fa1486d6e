/*
 * Wraps a ColorMatrixEffect as a node that transforms an input texture with a matrix, limited by
 * mask properties and blended by a dry/wet amount. Unlike the Prepare-and-enqueue nodes in this
 * library, it calls the effect's Apply directly and returns whatever texture view that call
 * yields.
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
    public class ColorMatrix : IDisposable
    {
        ColorMatrixEffect effect;

        public ColorMatrix(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.effect = new ColorMatrixEffect(graphicsDevice);
        }

        [Metadata(
           "flt.library.graphics.direct3d11.compositing.colormatrix",
           "ColorMatrix",
           "Direct3D11",
           SubCategory = "Compositing",
           Author = "daldetro",
           Help = ""
           )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)] bool enabled,
            EffectUnitMaskProperties maskProperties,
            Texture2dReadView input,
            Matrix matrix,
            float dryWet = 1f
            )
        {
            // Null input gives null. When the node is disabled the input is returned as is, so the
            // matrix and mask values are ignored.
            if (input == null) return null;
            if (!enabled) return input;

            return this.effect.Apply(input, maskProperties, matrix, dryWet);
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
