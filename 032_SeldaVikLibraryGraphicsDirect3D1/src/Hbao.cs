/*
 * Registers an Hbao post-processing unit after any upstream post-processors. The constructor
 * creates one HbaoUnit. Apply copies the radius, bias, step size, strength, exponent, resolution,
 * blur and factor settings into its effect properties, stores the enabled flag and the upstream
 * delegates, and returns Call. Call registers the upstream delegates first, then the unit when
 * enabled. The settings stay on the unit between Apply calls, and each call overwrites all of
 * them.
 */
using System;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core.Attributes;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class Hbao : IDisposable
    {
        private HbaoUnit unit;
        private bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

        public Hbao(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            
            // There is one unit per instance. It is kept for the instance's lifetime and released
            // only in Dispose.
            unit = new HbaoUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.hbao", "Hbao", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers"), Operator(false)]
        public ScenePostProcessorDelegate Apply(
            Spread<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enabled,
            float Radius = 10f,
            float AngleBias = 10f,
            HbaoShaders.StepSize StepSize = HbaoShaders.StepSize.Four,
            float Strength = 1,
            float PowerExponent = 1,
            bool FullResolution = true,
            HbaoShaders.KernelRadius BlurRadius = HbaoShaders.KernelRadius.Eight,
            float BlurSharpness = 1.0f,
            bool useAoFactor = false)
        {
            this.enabled = enabled;
            this.postProcessors = postProcessors;

            unit.EffectProperties.AngleBias = AngleBias;
            unit.EffectProperties.BlurRadius = BlurRadius;
            unit.EffectProperties.BlurSharpness = BlurSharpness;
            unit.EffectProperties.FullResolution = FullResolution;
            unit.EffectProperties.PowerExponent = PowerExponent;
            unit.EffectProperties.Radius = Radius;
            unit.EffectProperties.StepSize = StepSize;
            unit.EffectProperties.Strength = Strength;
            unit.EffectProperties.UseAOFactor = useAoFactor;

            return Call;
        }
        /// <summary>
        /// The scene renderer invokes this through the delegate from Apply. It reads the enabled
        /// flag and the chain stored there.
        /// </summary>
        public void Call(IScenePostProcessorRegisterContext context)
        {
            postProcessors.ApplyAll(context);

            if (enabled)
            {
                // A disabled stage skips only this registration, and the upstream processors above
                // have already registered.
                context.Register(unit);
            }
        }

        public void Dispose()
        {
            unit.Dispose();
        }
    }
}
