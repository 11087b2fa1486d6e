/*
 * Fog is added as one step of a scene's post-processing chain. Apply copies the fog and sun
 * settings into the FogUnit's effect properties, stores the enabled flag and the upstream post
 * processors in fields, and returns Call as the delegate. When the scene renderer invokes that
 * delegate with a register context, Call first applies the upstream processors and then registers
 * the fog unit only if fog is enabled. Call reads fields rather than captured values, so each
 * invocation uses whatever the latest Apply call stored.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class Fog: IDisposable
    {
        /// <summary>
        /// Effect unit registered into the chain; Apply writes its EffectProperties, and Dispose
        /// releases it.
        /// </summary>
        private FogUnit unit;
        private bool enabled;
        /// <summary>
        /// Upstream processors kept by Apply so Call can apply them before fog is registered.
        /// </summary>
        private Spread<ScenePostProcessorDelegate> postProcessors;

        public Fog(Direct3D11GraphicsDevice graphicsDevice, ShaderCollectionFactory shaderCollectionFactory)
        {
            if (graphicsDevice is null) throw new ArgumentNullException("graphicsDevice");
            unit = new FogUnit(graphicsDevice, shaderCollectionFactory);
            
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.fog",
            "Fog",
            "Direct3D11",
            SubCategory = "Scene.PostProcessor",
            Author = "daldetro",
            HeaderKey = "layers")]
        [Operator(false)]
        public ScenePostProcessorDelegate Apply(
            Spread<ScenePostProcessorDelegate> postProcessors, 
            [Default(true)] bool enabled,
            [Default(false)] bool enablePlane,
            [Default(false)] bool enableSun,
            Color4 FogColor,
            float FogStart,
            [Default(1f)] float FogDensity,
            [Default(new float[] { 0, 1, 0, 0 })] Vector4 FogPlane,
            [Default(10f)] float FogPlaneRange,
            [Default(new float[] {1, 1, 0, 0 })] Color4 SunColor,
            [Default(new float[] { 0f,1f,0f })] Vector3 sunDirection,
            [Default(1f)]float sunStrength,
            [Default(1f)]float sunPower)
        {
            // Kept on the instance so the delegate returned below sees the value from the most
            // recent Apply.
            this.enabled = enabled;
            this.postProcessors = postProcessors;

            unit.EffectProperties.EnabledSun = enableSun;
            unit.EffectProperties.EnablePlane = enablePlane;
            unit.EffectProperties.OtherSettings.FogColor = FogColor;
            unit.EffectProperties.OtherSettings.FogDensity = FogDensity;
            unit.EffectProperties.OtherSettings.FogPlane = FogPlane;
            unit.EffectProperties.OtherSettings.FogStart = FogStart;
            unit.EffectProperties.OtherSettings.SunColor = SunColor;
            unit.EffectProperties.OtherSettings.sunDirection = sunDirection;
            unit.EffectProperties.OtherSettings.sunPower = sunPower;
            unit.EffectProperties.OtherSettings.sunStrength = sunStrength;

            // Returns the instance method Call as the delegate, so all settings are read when it
            // runs rather than now.
            return Call;
        }
        
        
        public void Call( IScenePostProcessorRegisterContext context)
        {
          
            // Apply before all the fog stuff
            postProcessors.ApplyAll(context);

            // Upstream processors have already been applied, so turning fog off removes only the
            // fog step from the chain.
            if (enabled == false)
                return;

            context.Register(unit);
        }

        public void Dispose()
        {
            // The unit is the only owned resource; the stored post processors are not disposed
            // here.
            unit.Dispose();
        }
    }

}
