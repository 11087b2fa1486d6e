/*
 * Node that runs a GenerateNormalMapEffect on the input texture, using a reference channel and a
 * scale (1 by default). Each call prepares the effect, gives its Apply method to the device's
 * command encoder under "NormalMap" and returns the effect's read view. The single effect instance
 * is disposed with the node.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class GenerateNormalMap : IDisposable
    {
        /// <summary>
        /// Kept for the command encoder used in Apply.
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;
        GenerateNormalMapEffect effect;

        public GenerateNormalMap(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            this.effect = new GenerateNormalMapEffect(this.graphicsDevice);
        }

        [Metadata(
           "flt.library.graphics.direct3d11.compositing.generatenormalmap",
           "NormalMap",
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
            ColorChannel referenceChannel,
            float scale = 1f
            )
        {
            // Null input yields null and a disabled node yields the input unchanged, with nothing
            // handed to the encoder.
            if (input == null) return null;
            if (!enabled) return input;

            this.effect.Prepare(input, referenceChannel, scale);
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("NormalMap", this.effect.Apply);

            return this.effect.ReadView;
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
