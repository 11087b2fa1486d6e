/*
 * Applies a threshold effect to a texture and returns the effect's output view. Apply returns
 * early on a null input or a disabled node. Otherwise it passes the input, channel, mode,
 * reference value and pass/fail colors to the effect's Prepare, then queues the effect's Apply on
 * the device's command encoder. Unlike the effect unit nodes, this node produces a texture
 * directly instead of a layer delegate.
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
using static SeldaVik.Graphics.Direct3D11.Compositing.ThresholdShaders;
using SeldaVik.Core.IO;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Threshold operator. 
    /// </summary>
    [ServiceImporter]
    public class Threshold : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Created with the device and kept for the node's lifetime; its ReadView is what Apply
        /// returns.
        /// </summary>
        private ThresholdEffect effect;

        public Threshold(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            effect = new ThresholdEffect(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.threshold", "Threshold", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)]bool enabled, 
            Texture2dReadView input,
            ReferenceChannel referenceChannel, 
            ThresholdMode mode, 
            float referenceValue,
            [Default(new float[] { 1f, 1f, 1f, 1f })]Color4 passColor,
            [Default(new float[] { 0f, 0f, 0f, 1f })]Color4 failColor)
        {
            // A null input yields null. A disabled node with an input passes that view straight
            // through, so downstream nodes still get an image.
            if (input == null) return (null);
            if (!enabled) return input;
            
            effect.Prepare(input, referenceChannel, mode, referenceValue, passColor, failColor);

            // Only queued here; the effect's Apply runs when the command encoder executes its
            // queue, after Prepare has already stored this call's settings.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Threashold", effect.Apply);

            return effect.ReadView;
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
