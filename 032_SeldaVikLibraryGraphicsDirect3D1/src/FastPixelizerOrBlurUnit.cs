/*
 * Serves two node entry points, Pixelize and Blur, from one fast pixelize-or-blur effect unit.
 * Each entry point records the enabled flag and the parent delegates. It then sets the Blur switch
 * (false for Pixelize, true for Blur) together with amount, dry/wet and mask, and returns Apply as
 * the layer delegate. Apply runs the parent delegates before registering the unit. Both entry
 * points write the same fields and the same effect unit, so whichever ran last decides the mode
 * and the values this instance registers.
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
    public class FastPixelizerOrBlurUnit : IDisposable
    {
        private Spread<EffectLayerDelegate> parentEffects;
        private FastPixelizeOrBlurEffectUnit effect;
        private bool enabled;

        public FastPixelizerOrBlurUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new FastPixelizeOrBlurEffectUnit(graphicsDevice);
        }


        [Metadata("flt.library.graphics.direct3d11.compositing.fastpixelizeunit", "FastPixelize", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Pixelize(
            Spread<EffectLayerDelegate> parentEffects,
            [Default(true)]bool enabled,
            float amount = 0f, 
            float dryWet = 1f, 
            EffectUnitMaskProperties maskProperties = null)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            effect.EffectProperties.Blur = false;
            effect.EffectProperties.Amount = amount;
            // amount defaults to 0 and dryWet to 1 at this node; both are forwarded unchanged,
            // with no clamping here.
            effect.EffectProperties.DryWet = dryWet;
            effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;

            return Apply;
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.fastblurunit", "FastBlur", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Blur(
            Spread<EffectLayerDelegate> parentEffects,
            [Default(true)]bool enabled,
            float amount = 0f,
            float dryWet = 1f,
            EffectUnitMaskProperties maskProperties = null)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            // This flag is the only setting that separates the blur path from Pixelize.
            effect.EffectProperties.Blur = true;
            effect.EffectProperties.Amount = amount;
            effect.EffectProperties.DryWet = dryWet;
            effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;

            return Apply;
        }


        /// <summary>
        /// Both entry points return this method as their delegate. When enabled is false, the
        /// parents are still applied and only this unit is skipped.
        /// </summary>
        public void Apply(IEffectLayerContext context)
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
