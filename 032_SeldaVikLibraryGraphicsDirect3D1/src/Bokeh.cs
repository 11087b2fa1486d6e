/*
 * Registers a bokeh post-processing unit behind a chain of earlier post-processors, in the same
 * pattern as the other effect wrappers here. The constructor builds one BokehUnit. Apply writes
 * the texture and thresholds into the unit's effect properties, stores the enabled flag and the
 * upstream delegates, and returns Call. Call registers the upstream delegates first and then this
 * unit, which needs both the enabled flag and a bokeh texture.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class Bokeh : IDisposable
    {
        private BokehUnit unit;
        private bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

        public Bokeh(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            
            unit = new BokehUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.bokeh", "Bokeh", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers"), Operator(false)]
        public ScenePostProcessorDelegate Apply(
            Spread<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enabled,
            Texture2dReadView bokehTexture,
            float MinimumBlur = 0.5f,
            float MinimumBrightness = 0.5f,
            float MaximumRadius = 0.1f,
            float ColorFallOff = 0.2f,
            float DepthCutOff = 0.0f)
        {
            this.enabled = enabled;
            this.postProcessors = postProcessors;

            unit.EffectProperties.ColorFallOff = ColorFallOff;
            // A null texture is allowed here. It makes Call skip registering the unit instead of
            // failing.
            unit.EffectProperties.BokehTexture = bokehTexture;
            unit.EffectProperties.DepthCutOff = DepthCutOff;
            unit.EffectProperties.MaxRadius = MaximumRadius;
            unit.EffectProperties.MinBlur = MinimumBlur;
            unit.EffectProperties.MinBright = MinimumBrightness;

            // The delegate is bound to this instance, so a later Apply changes what an earlier
            // returned delegate registers.
            return Call;
        }
        public void Call(IScenePostProcessorRegisterContext context)
        {
            postProcessors.ApplyAll(context);

            // If enabled is true but there is no texture, the effect is left out, while the
            // upstream chain still registers.
            if (enabled && unit.EffectProperties.BokehTexture != null)
            {
                context.Register(unit);
            }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref unit);
        }
    }
}
