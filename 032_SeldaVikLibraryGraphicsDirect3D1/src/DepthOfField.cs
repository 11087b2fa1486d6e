/*
 * Registers a depth-of-field post-processing unit after any upstream post-processors. The
 * constructor creates one DepthOfFieldUnit. Apply sets its blur size and pass mode, stores the
 * enabled flag and the upstream delegates, and returns Call, which lets the upstream delegates
 * register first and then adds the unit only when enabled.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DepthOfField : IDisposable
    {
        private DepthOfFieldUnit unit;
        private bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

        public DepthOfField(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            
            unit = new DepthOfFieldUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.depthoffield", "DepthOfField", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers"), Operator(false)]
        public ScenePostProcessorDelegate Apply(
            Spread<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enabled,
            float blurSize = 9,
            bool useTwoPass = true)
        {
            // Call reads this flag, not Apply, so the flag takes effect the next time the returned
            // delegate runs.
            this.enabled = enabled;
            this.postProcessors = postProcessors;

            unit.EffectProperties.blurSize = blurSize;
            unit.EffectProperties.UseTwoPass = useTwoPass;

            return Call;
        }
        public void Call(IScenePostProcessorRegisterContext context)
        {
            // This runs before the enabled check, so a disabled stage still passes its upstream
            // processors through.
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
