/*
 * Turns a colorize-alpha effect unit into a chainable effect layer node. Apply records the enabled
 * flag and the parent delegates. It copies the tint color, the pre-gray and luminance-as-alpha
 * switches and the mask onto the one effect unit created in the constructor, and returns Call. An
 * effect layer context invokes Call, which applies the parent delegates before registering this
 * unit, so the stack order follows the graph from upstream to downstream.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Collections;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ColorizeAlphaUnit : IDisposable
    {
        /// <summary>
        /// This node owns the unit for its whole life; every Apply call reuses it, and only Dispose
        /// releases it.
        /// </summary>
        private ColorizeAlphaEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        private bool enabled;

        public ColorizeAlphaUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new ColorizeAlphaEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.colorizealphaunit", "ColorizeAlpha", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(
            Spread<EffectLayerDelegate> parentEffects,
            [Default(true)]bool enabled,
            [Default(1.0f)]Color4 color,
            bool presetToGray,
            bool setLuminanceAsAlpha,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            effect.EffectProperties.Color = color;
            effect.EffectProperties.PreGray = presetToGray;
            effect.EffectProperties.SetLuminanceAsAlpha = setLuminanceAsAlpha;
            effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;

            return Call;
        }

        /// <summary>
        /// With enabled false the parents still run and only this unit is left out; a null parent
        /// spread means there are no upstream effects.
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
