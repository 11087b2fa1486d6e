/*
 * Wraps a Sobel effect unit as one link in a chain of compositing layers. Apply stores the enabled
 * flag and the upstream delegates, writes threshold, mode, control texture and mask onto the
 * single effect's properties, and returns its own Call method as the layer delegate. When that
 * delegate later runs with a layer context, it first applies every upstream delegate and then
 * registers this effect. This unit's effect therefore lands after those of its parents.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SobelUnit:IDisposable
    {
        private SobelEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        /// <summary>
        /// Read when Call runs, not when Apply returns. The delegate is bound to this instance, so
        /// it uses whatever the latest Apply stored.
        /// </summary>
        bool enabled = false;

        public SobelUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.effect = new SobelEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.sobelunit" , "Sobel" , "Direct3D11" , SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(Spread<EffectLayerDelegate> parentEffects, [Default(true)] bool enabled , float threshold = 2.0f, SobelEffectUnit.Mode mode = SobelEffectUnit.Mode.Luminance, Texture2dReadView controlTexture = null , EffectUnitMaskProperties maskProperties = null)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;
            // A null mask falls back to EffectUnitMaskProperties.Default.
            this.effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;
            this.effect.EffectProperties.ApplyMode = mode;
            this.effect.EffectProperties.ControlTexture = controlTexture;
            this.effect.EffectProperties.Threshold = threshold;
            return Call;
        }

        private void Call(IEffectLayerContext context)
        {
            if (parentEffects != null)
            {
                // Upstream layers run even when this unit is disabled, so switching it off removes
                // only its own effect from the chain.
                parentEffects.ApplyAll(context);
            }

            if (enabled)
            {
                // Registered after the parents, which fixes this effect's place in the context's
                // order.
                context.Register(effect);
            }
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
