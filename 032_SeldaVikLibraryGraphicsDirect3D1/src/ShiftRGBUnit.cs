/*
 * Wraps an RGB channel-shift effect unit as a chainable effect layer node. Apply stores the
 * enabled flag and the parent delegates. It hands to one effect unit the three per-channel
 * direction vectors, the strength, the control mode, the control texture, the mask-as-control
 * switch and the mask, then returns Call. Call applies the parents first and then registers this
 * unit, reading the fields at the moment it is invoked.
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
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ShiftRGBUnit : IDisposable
    {
        private ShiftRGBEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        private bool enabled;

        public ShiftRGBUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new ShiftRGBEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.shiftrgbunit", "ShiftRGB", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(
            Spread<EffectLayerDelegate> parentEffects,
            [Default(true)]bool enabled,
            Vector2 redDirection,
            Vector2 greenDirection,
            Vector2 blueDirection,
            [Default(1.0f)] Vector3 strength,
            bool UseMaskAsControl,
            ShiftRGBControlMode ControlMode,
            Texture2dReadView ControlTexture,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;
            // Each channel has its own direction input, and the values are stored as given,
            // without normalising.
            effect.EffectProperties.RedDirection = redDirection;
            effect.EffectProperties.GreenDirection = greenDirection;
            effect.EffectProperties.BlueDirection = blueDirection;
            effect.EffectProperties.Strength = strength;
            
            // A null mask is replaced by the default mask settings; the control texture, unlike
            // the mask, is stored even when null.
            effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;
            effect.EffectProperties.ControlMode = ControlMode;
            effect.EffectProperties.ControlTexture = ControlTexture;
            effect.EffectProperties.MaskAsControl = UseMaskAsControl;

            return Call;
        }

        /// <summary>
        /// Runs when the layer context invokes the returned delegate. With enabled false, the
        /// parents are still applied and only this unit is skipped.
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
