/*
 * Wraps a hue, saturation, contrast and brightness effect unit as a chainable effect layer node.
 * Apply stores the enabled flag and the parent delegates, maps its four inputs onto the effect
 * unit's properties and returns Call. Call applies the parents and then registers this unit. It
 * reads the fields at that time, so the most recent Apply decides what is registered.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class HSCBUnit : IDisposable
    {
        private HSCBEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        private bool enabled;

        public HSCBUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new HSCBEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.hscbunit", "HSCB", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(
            Spread<EffectLayerDelegate> parentEffects,
            [Default(true)]bool enabled,
            float hue,
            [Default(1.0f)] float saturation,
            float brightness,
            [Default(1.0f)] float contrast,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            // The properties are set in a different order from the inputs, and hue goes to
            // hueShift. Only saturation and contrast carry a node default, which is 1.
            effect.EffectProperties.brightness = brightness;
            effect.EffectProperties.contrast = contrast;
            effect.EffectProperties.hueShift = hue;
            effect.EffectProperties.saturation = saturation;
            
            // A null mask is replaced by the default mask settings.
            effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;
            
            return Call;
        }

        /// <summary>
        /// A disabled node still applies its parents and leaves out only this unit.
        /// </summary>
        public void Call(IEffectLayerContext context)
        {
            //enqueue parent effects
            if (parentEffects != null)
                parentEffects.ApplyAll(context);

            //register effect unit
            if (enabled)
                context.Register(effect);
        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
