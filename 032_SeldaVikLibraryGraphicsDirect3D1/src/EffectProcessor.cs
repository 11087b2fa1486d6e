/*
 * Runs a chain of effect layers over an input texture. Each layer delegate records commands into a
 * shared EffectLayerContext, which is cleared at the start of every call. When commands were
 * recorded, the processor context executes them on the input with the mask, output size, dry/wet
 * and strength values. Several cases return the input unchanged without any processing.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX.DXGI;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class EffectProcessor : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Reused across calls; the Clear in ApplyEffects keeps commands from an earlier call out
        /// of this one.
        /// </summary>
        private EffectLayerContext layerContext;
        private EffectProcessorContext processorContext;

        public EffectProcessor(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            layerContext = new EffectLayerContext();
            processorContext = new EffectProcessorContext(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.renderers.effectProcessor", "EffectProcessor", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView ApplyEffects(Spread<EffectLayerDelegate> effectLayers, Texture2dReadView input, Texture2dReadView maskTexture,
                                              [Default(true)]bool enabled, [Default(true)]bool useInputSize,
                                              int width = 1280, int height = 720, 
                                              float dryWet = 1.0f, float strength = 1.0f)
        {
            // Null input gives null; disabled, no layers, or layers that record no commands all
            // return the input as is.
            if (input == null)
                return null;

            if (!enabled)
                return input;

            if (effectLayers == null ||effectLayers.SliceCount == 0)
                return input;

            layerContext.Clear();
            for (int i = 0; i < effectLayers.SliceCount; i++)
            {
                // Null slices are skipped, and delegates run in slice order, so the recorded
                // command order follows the spread order.
                if(effectLayers[i] != null)
                    effectLayers[i](layerContext);
            }

            if (layerContext.Commands.Count == 0)
                return input;
            
            // The mask is assigned every call, including null, so a mask from an earlier call does
            // not linger.
            processorContext.MaskTexture = maskTexture;
            // Example: useInputSize false with a 1920x1080 input and default arguments produces a
            // 1280x720 output; true keeps 1920x1080.
            var outTextureSize = useInputSize ? input.Size : new SharpDX.Size2(width, height);

            return processorContext.Apply(input, outTextureSize, layerContext.Commands, dryWet, strength);
        }

        public void Dispose()
        {
            // Only the processor context holds disposable resources here; the device is not
            // disposed.
            SafeDispose(ref processorContext);
        }
    }
}
