/*
 * Registers an FXAA anti-aliasing post-processing unit after any upstream post-processors. The
 * constructor creates one FxaaUnit. Apply sets its quality level and alpha handling, stores the
 * enabled flag and the upstream delegates, and returns Call, which registers the upstream
 * delegates and then this unit if enabled.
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
    public class Fxaa : IDisposable
    {
        private FxaaUnit unit;
        private bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

        public Fxaa(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            unit = new FxaaUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.fxaa", "Fxaa", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers"), Operator(false)]
        public ScenePostProcessorDelegate Apply(
            Spread<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enabled,
            FxaaShaders.FxaaQuality quality = FxaaShaders.FxaaQuality.Medium,
            bool preserveAlpha = true)
        {
            this.enabled = enabled;
            this.postProcessors = postProcessors;

            unit.EffectProperties.Quality = quality;
            unit.EffectProperties.PreserveAlpha = preserveAlpha;

            // Apply returns a bound method, so each delegate from this instance uses whatever
            // settings Apply wrote last.
            return Call;
        }
        public void Call(IScenePostProcessorRegisterContext context)
        {
            // Upstream registration comes first, so this unit is registered after every processor
            // in the chain.
            postProcessors.ApplyAll(context);

            if (enabled)
            {
                context.Register(unit);
            }
        }

        public void Dispose()
        {
            unit.Dispose();
        }
    }
}
