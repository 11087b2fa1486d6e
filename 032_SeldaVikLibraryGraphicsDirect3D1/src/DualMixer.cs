/*
 * Renders two layer mixes per call, a main output and a preview, each with its own MultiLayerMixer
 * and its own size. swapBank picks which blend unit list feeds which mixer, so toggling it
 * exchanges main and preview content. Each mixer gets its properties first, and then its Apply is
 * queued on the device's command encoder. The returned textures are the mixers' Result views, read
 * right away, and they are filled when the queued commands run.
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
    public class DualMixer : IDisposable
    {
        // Internal use

        private Direct3D11GraphicsDevice graphicsDevice;

        private MultiLayerMixer mixerMain;
        private MultiLayerMixer mixerPreview;

        public DualMixer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            mixerMain = new MultiLayerMixer(graphicsDevice);
            mixerPreview = new MultiLayerMixer(graphicsDevice);
        }


        [Metadata("flt.library.graphics.direct3d11.compositing.multimixerdual",  "DualMultiMixer", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply([Default(1280)] int width, [Default(720)] int height, [Default(1280)] int previewWidth, [Default(720)] int previewHeight, bool swapBank,
            [DataCollector] IReadOnlyList<BlendUnit> blendUnits1, [DataCollector] IReadOnlyList<BlendUnit> blendUnits2, out Texture2dReadView preview)
        {
            // Example: swapBank true sends blendUnits2 to the main mixer at width by height and
            // blendUnits1 to the preview at previewWidth by previewHeight.
            var units = swapBank ? blendUnits2 : blendUnits1;
            var previewUnits = swapBank ? blendUnits1 : blendUnits2;

            mixerPreview.SetProperties(previewWidth, previewHeight, previewUnits);
            mixerMain.SetProperties(width, height, units);
            // Properties are set above before queueing so each queued Apply uses this call's size
            // and units; main is queued ahead of preview.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Multi mixer Main", mixerMain.Apply);
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Multi mixer Preview", mixerPreview.Apply);

            preview = mixerPreview.Result;

            return mixerMain.Result;
        }

        /// <summary>
        /// Disposes both mixers; the graphics device belongs to the caller.
        /// </summary>
        public void Dispose()
        {
            mixerMain.Dispose();
            mixerPreview.Dispose();
        }
    }
}
