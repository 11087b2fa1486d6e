/*
 * Registers a bloom post-processing unit behind a chain of earlier post-processors. The
 * constructor builds one BloomUnit for the device. Apply copies its settings into the unit's
 * effect properties, keeps the enabled flag and the upstream delegates in fields, and returns Call
 * as the delegate. The scene renderer later runs Call, which lets the upstream delegates register
 * first and then registers the unit if it is enabled. Call reads fields that Apply sets, so Apply
 * must run first, and every delegate Apply has returned uses the latest settings.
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
    public class Bloom : IDisposable
    {
        /// <summary>
        /// Created once per instance and reused across Apply calls. Only its effect properties
        /// change, and Dispose releases it.
        /// </summary>
        private BloomUnit unit;
        private bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

        public Bloom(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            
            unit = new BloomUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.bloom", "Bloom", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers"), Operator(false)]
        public ScenePostProcessorDelegate Apply(
            Spread<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enabled,
            int LevelCount = 4,
            float LerpValue = 0.3f,
            float Strength = 1,
            float MinimumBrightness = 0.5f,
            float BlurWidth = 1.0f,
            BloomUnit.BloomMode bloomMode = BloomUnit.BloomMode.Simple,
            BloomUnit.BrightPassMode brightPassMode = BloomUnit.BrightPassMode.Binary,
            bool addEmissive = false
        )
        {
            this.enabled = enabled;
            this.postProcessors = postProcessors;

            unit.EffectProperties.BlurWidth = BlurWidth;
            unit.EffectProperties.LerpValue = LerpValue;
            unit.EffectProperties.LevelCount = LevelCount;
            unit.EffectProperties.MinimumBrightness = MinimumBrightness;
            unit.EffectProperties.Strength = Strength;
            unit.EffectProperties.BlurMode = bloomMode;
            unit.EffectProperties.BrightPassMode = brightPassMode;
            unit.EffectProperties.AddEmissive = addEmissive;

            return Call;
        }
        public void Call(IScenePostProcessorRegisterContext context)
        {
            // The upstream processors register before this unit, so the unit is registered after
            // all of them in the context.
            postProcessors.ApplyAll(context);

            // When bloom is disabled, the upstream chain still registers, so turning it off
            // removes only this one stage.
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
