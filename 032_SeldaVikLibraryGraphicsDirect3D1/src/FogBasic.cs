/*
 * Registers a fog post-processing unit after any upstream post-processors. The constructor builds
 * one FogBasicUnit. Apply writes the plane and sun switches and the density map texture and
 * sampler directly onto the unit's effect properties. It writes the colors, densities, plane and
 * sun values into the nested OtherSettings. It then stores the enabled flag and the upstream
 * delegates and returns Call. Call lets the upstream delegates register and then adds the fog unit
 * when enabled.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class FogBasic : IDisposable
    {
        private FogBasicUnit unit;
        private bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

        public FogBasic(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            
            unit = new FogBasicUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.fog", "RangeFog", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers"), Operator(false)]
        public ScenePostProcessorDelegate Apply(
            Spread<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enabled,
            [Default(false)] bool enablePlane,
            [Default(false)] bool enableSun,
            [Default(new float[] { 0f, 0f, 0f, 1f })] Color4 FogColor,
            float FogStart,
            [Default(1f)] float FogDensity,
            float FogPlaneToDistanceFactor,
            [Default(new float[] { 0f, 1f, 0f, 0f })] Vector4 FogPlane,
            [Default(10f)] float FogPlaneRange,
            [Default(new float[] { 1f, 1f, 0f, 1f })] Color4 SunColor,
            [Default(new float[] { 0f, 1f, 0f })] Vector3 sunDirection,
            [Default(1f)] float sunStrength,
            [Default(1f)] float sunPower,
            Texture2dReadView densityMapTexture,
            SamplerState densityMapSampler)
        {
            this.enabled = enabled;
            this.postProcessors = postProcessors;

            // These two switches are set on the effect properties themselves, while the numeric
            // settings below go into the nested OtherSettings.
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
            // The texture and sampler are stored as given. Unlike the bokeh wrapper, Call
            // registers this unit whatever they hold.
            unit.EffectProperties.DensityMapTexture = densityMapTexture;
            unit.EffectProperties.DensityMapSampler = densityMapSampler;
            unit.EffectProperties.OtherSettings.FogPlaneToDistanceFactor = FogPlaneToDistanceFactor;

            return Call;
        }
        public void Call(IScenePostProcessorRegisterContext context)
        {
            postProcessors.ApplyAll(context);

            // Disabling fog drops only this unit, and the upstream chain registered above is
            // unaffected.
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
