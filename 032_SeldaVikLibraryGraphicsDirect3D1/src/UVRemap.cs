/*
 * Remaps a color texture through a UV texture and returns the effect's output view. Apply checks
 * its inputs and prepares the effect with both textures and the two switches. It then queues the
 * effect's Apply on the device's command encoder and returns the effect's ReadView.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;
using Color = SharpDX.Color;
using SeldaVik.Runtime.Attributes;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// UVRemap Operator
    /// </summary>
    [ServiceImporter]
    public class UVRemap : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private UVRemapEffect effect;

        public UVRemap(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            effect = new UVRemapEffect(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.uvremap", "UVRemap", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)]bool enabled, 
            Texture2dReadView colorTexture, 
            Texture2dReadView uvTexture, 
            bool sizeAsColor = true, 
            bool uvMapInPixels = false)
        {

            // The checks run in this order: a missing color texture gives null, and a disabled
            // node or a missing UV texture gives the color texture back unchanged. Only a complete
            // input pair reaches Prepare and the queued render.
            if (colorTexture == null) return (null);
            if (!enabled) return (colorTexture);
            if (uvTexture == null) return (colorTexture);

            effect.Prepare(colorTexture, uvTexture, sizeAsColor, uvMapInPixels);

            // The command is only queued after Prepare has stored this call's inputs; it runs
            // whenever the encoder executes its queue.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("UVMap", effect.Apply);

            return effect.ReadView;
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
