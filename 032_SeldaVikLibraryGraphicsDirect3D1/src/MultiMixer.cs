/*
 * Single-output mixer node. Each call sets the size and blend unit list on one MultiLayerMixer,
 * then queues the mixer's Apply on the device's command encoder. It returns the mixer's Result
 * right away, and that texture is filled when the queued command runs.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class MultiMixer : IDisposable
    {
        // Internal use
        private Direct3D11GraphicsDevice graphicsDevice;

        private MultiLayerMixer mixer;


        public MultiMixer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            mixer = new MultiLayerMixer(graphicsDevice);
        }


        [Metadata("flt.library.graphics.direct3d11.compositing.multimixer",  "MultiMixer", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply([Default(1280)] int width, [Default(720)] int height,
            [DataCollector] IReadOnlyList<BlendUnit> blendUnits)
        {
            // Properties must be set before queueing so the queued Apply works with this call's
            // size and blend units.
            mixer.SetProperties(width, height, blendUnits);
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Multi mixer", mixer.Apply);
            return mixer.Result;
        }

        /// <summary>
        /// Disposes the mixer only; the graphics device belongs to the caller.
        /// </summary>
        public void Dispose()
        {
            mixer.Dispose();
        }
    }
}
