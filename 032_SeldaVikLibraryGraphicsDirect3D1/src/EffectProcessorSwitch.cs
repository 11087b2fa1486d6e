/*
 * Picks one of several collected effect-layer lists by index and runs it over the input texture.
 * Each delegate in the chosen list writes its commands into a shared EffectLayerContext, which is
 * cleared at the start of every call. The gathered commands, the mask texture and an output size
 * then go to an EffectProcessorContext, which produces the result. Both contexts are created once
 * and reused, so each call overwrites what the previous one left in them.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Collections.Generic;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class EffectProcessorSwitch : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Collects the commands the layer delegates emit. It is shared across calls and cleared at
        /// the start of each.
        /// </summary>
        EffectLayerContext layerContext;
        EffectProcessorContext processorContext;

        public EffectProcessorSwitch(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            this.layerContext = new EffectLayerContext();
            this.processorContext = new EffectProcessorContext(this.graphicsDevice);
        }

        [Metadata(
           "flt.library.graphics.direct3d11.renderers.effectswitcher",
           "EffectSwitcher",
           "Direct3D11",
           SubCategory = "Compositing",
           Author = "daldetro",
           Help = ""
           )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView ApplyEffects(
           Texture2dReadView input,
           Texture2dReadView maskTexture,
           [DataCollector] IReadOnlyList<Spread<EffectLayerDelegate>> effectLayers,
           [Default(0)] int index,
           [Default(true)] bool enabled,
           [Default(true)] bool useInputSize,
           [Default(1280)] int width,
           [Default(720)] int height,
           [Default(1f)] float dryWet,
           [Default(1f)] float strength
           )
        {
            if (input == null) return null;
            if (!enabled) return input;

            if (effectLayers == null || effectLayers.Count == 0) return input;
            // The index is passed through InfiniteModIndexer with the list count before it selects
            // a list. The empty check above keeps that count nonzero.
            int _index = SeldaVik.Core.Utilities.InfiniteModIndexer(index, effectLayers.Count);
            var _layerCollection = effectLayers[_index];
            if (_layerCollection.SliceCount == 0) return input;

            this.layerContext.Clear();

            for (int i = 0; i < _layerCollection.SliceCount; i++)
            {
                var _delegate = _layerCollection[i];
                // Null entries in the spread are skipped rather than invoked.
                if (_delegate == null) continue;
                _delegate(layerContext);
            }

            // If no delegate added a command, the input is returned unchanged and the processor
            // context is not touched.
            if (layerContext.Commands.Count == 0) return input;

            this.processorContext.MaskTexture = maskTexture;

            // With useInputSize set, the output matches the input size. Otherwise width and height
            // are used, so the defaults give a 1280 by 720 output.
            Size2 _outputSize = useInputSize ? input.Size : new Size2(width, height);

            return this.processorContext.Apply(input, _outputSize, layerContext.Commands, dryWet, strength);
        }

        public void Dispose()
        {
            this.processorContext.Dispose();
        }
    }
}
