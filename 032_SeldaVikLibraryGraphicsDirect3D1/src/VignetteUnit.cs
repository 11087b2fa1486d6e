/*
 * Wraps a vignette effect unit as one link in a chain of compositing layers. Apply records the
 * enabled flag and the upstream delegates, copies radius, softness, intensity, aspect flag and
 * mask onto the single effect's properties, and returns Call as the layer delegate. Invoking that
 * delegate applies all upstream delegates first and then, if enabled, registers the vignette
 * effect, so it follows its parents in the context.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class VignetteUnit:IDisposable
    {
        private VignetteEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        /// <summary>
        /// Used by Call at invocation time. A delegate returned by an earlier Apply reflects the
        /// settings of the most recent one.
        /// </summary>
        bool enabled = false;

        public VignetteUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.effect = new VignetteEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.vignetteunit" , "Vignette" , "Direct3D11" , SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects, [Default(true)] bool enabled , float radius = 0.75f, float softness = 0.45f, float intensity = 0.5f, bool useAspect = true, EffectUnitMaskProperties maskProperties = null)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;
            // A null mask is replaced with EffectUnitMaskProperties.Default.
            this.effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;

            // These settings go straight onto the shared effect instance, so they take effect for
            // every delegate this object has returned.
            this.effect.EffectProperties.Radius = radius;
            this.effect.EffectProperties.Softness = softness;
            this.effect.EffectProperties.Intensity = intensity;
            this.effect.EffectProperties.UseAspect = useAspect;

            
            return Call;
        }

        private void Call(IEffectLayerContext context)
        {
            if (parentEffects != null)
            {
                // Parents are applied even when this unit is disabled, so the rest of the chain
                // keeps working.
                parentEffects.ApplyAll(context);
            }

            if (enabled)
            {
                // Only this unit's vignette is skipped when enabled is false.
                context.Register(effect);
            }
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
