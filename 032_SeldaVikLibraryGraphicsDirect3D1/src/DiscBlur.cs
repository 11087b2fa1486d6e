/*
 * Wraps a disc-based blur effect unit as a node in an effect layer stack. Pixelize records the
 * enabled flag and the parent delegates, sets the blur size and the mask on the effect unit, and
 * returns Call. Call runs the parent delegates before registering this unit. It reads the fields
 * when invoked, so the values from the latest Pixelize call apply.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using static SeldaVik.Graphics.Direct3D11.Compositing.ThresholdShaders;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// True DOF effect unit using discs
    /// </summary>
    [ServiceImporter]
    public class DiscBlur : IDisposable
    {
        /// <summary>
        /// Null when no upstream effects are wired; Call then registers only this unit.
        /// </summary>
        private Spread<EffectLayerDelegate> parentEffects;
        private DiscBlurEffectUnit effect;
        private bool enabled;

    public DiscBlur(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            effect = new DiscBlurEffectUnit(graphicsDevice);
        }


        /// <summary>
        /// Adds a blur pass to the affect stack
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.compositing.discblurunit", "DiscBlur", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Pixelize(
            Spread<EffectLayerDelegate> parentEffects,
            [Default(true)]bool enabled,
            float blurWidth = 0f,
            EffectUnitMaskProperties maskProperties = null)
        {
            this.enabled = enabled;
            this.parentEffects = parentEffects;

            // The blur width is passed through unchanged; when no width is given, the effect unit
            // receives the default of 0.
            effect.EffectProperties.BlurSize = blurWidth;
            effect.EffectProperties.MaskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;

            return Call;
        }

        /// <summary>
        /// Invoked by the layer context; with enabled false the parents are still applied and only
        /// the blur is skipped.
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
