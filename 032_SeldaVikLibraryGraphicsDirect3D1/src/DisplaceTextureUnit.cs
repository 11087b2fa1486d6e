/*
 * Wraps a displacement-map effect unit as a chainable effect layer node. Apply stores the enabled
 * flag and the parent delegates. It hands the displacement texture, its sampler, the strength, the
 * blend switch and the mask to one effect unit, and returns Call. Call applies the parents first
 * and then registers this unit, so the unit is registered after every upstream effect in the same
 * context.
 */
using System;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;

using SharpDX.Direct3D11;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DisplaceTextureUnit : IDisposable
    {
        private DisplacementMapEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        private bool enabled;

        public DisplaceTextureUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new DisplacementMapEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.displacetextureunit", "DisplaceTexture", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(
            Spread<EffectLayerDelegate> parentEffects,
            [Default(true)]bool enabled,
            Texture2dReadView displacementMap,
            SamplerState TextureSampler,
            [Default(1f) ]float amount,
            bool blend,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            effect.EffectProperties.Blend = blend;
            effect.EffectProperties.TextureSampler = TextureSampler;
            effect.EffectProperties.DisplacementTexture = displacementMap;
            // The amount input is stored unchanged as the effect's Strength; the node default for
            // it is 1.
            effect.EffectProperties.Strength = amount;
            // Without a mask input, the default mask settings are used instead of null.
            effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;

            return Call;
        }

        /// <summary>
        /// The layer context calls this, not Apply. It reads the fields current at that moment, so
        /// an Apply made after the delegate was handed out still changes what it registers.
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
