/*
 * Exposes a color-matrix effect unit as a chainable node of an effect layer stack. Apply stores
 * the enabled flag and the parent delegates, writes the matrix and the mask onto a single effect
 * unit, and returns Call. When a layer context invokes Call, the parents run first and this unit
 * is registered after them, so effects stack from upstream to downstream. Call reads the fields
 * only at that point, so the values from the latest Apply are the ones used.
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
    public class ColorMatrixUnit : IDisposable
    {
        private ColorMatrixEffectUnit effect;
        private Spread<EffectLayerDelegate> parentEffects;
        private bool enabled;

        public ColorMatrixUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new ColorMatrixEffectUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.colormatrixunit", "ColorMatrix", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Apply(
            Spread<EffectLayerDelegate> parentEffects,
            [Default(true)]bool enabled,
            SharpDX.Matrix colorMatrix,
            EffectUnitMaskProperties maskProperties)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;
            effect.EffectProperties.ColorMatrix = colorMatrix;
            // A null mask falls back to the default mask settings, so the effect unit always
            // receives a mask object.
            effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;

            return Call;
        }

        /// <summary>
        /// A disabled node still forwards its parents, so turning it off removes only this effect
        /// and keeps the rest of the chain.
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
