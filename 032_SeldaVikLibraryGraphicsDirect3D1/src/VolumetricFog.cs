/*
 * A scene post-processor for volumetric fog driven by a 3D density texture. Apply stores the
 * enabled flag and the upstream post-processors, converts the colors and transform into the unit's
 * settings, and returns Call. Call runs the upstream processors first and then registers the
 * VolumetricFogUnit when it is enabled.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class VolumetricFog : IDisposable
	{
		private VolumetricFogUnit unit;
		private bool enabled;
		private Spread<ScenePostProcessorDelegate> postProcessors;

		public VolumetricFog(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			unit = new VolumetricFogUnit(graphicsDevice);
		}
		

		[OperatorAttribute(false)]
		[MetadataAttribute("flt.library.graphics.direct3d11.scene.postprocessing.volumetricfog", "VolumetricFog", "Direct3D11",
			Author = "node_author", HeaderKey = "layers", SubCategory = "Scene.PostProcessor")]
		public ScenePostProcessorDelegate Apply(Spread<ScenePostProcessorDelegate> postProcessors, [Default(true)] bool enabled, [Default(FogShaders.StepCount._64)]FogShaders.StepCount StepCount,
			[Default(new float[] { 0f, 0f, 0f, 1f })] Color4 FogColor, float FogStart,[Default(1.0f)]float FogDensity, [Default(new float[] { 1f, 1f, 0f, 1f })] Color4 SunColor, [Default(new float[] { 0f, 1f, 0f })] Vector3 sunDirection, [Default(1f)] float volumdDensityFactor, Texture3dReadView densityMapTexture, SamplerState densityMapSampler,Matrix densityMapTransform)
		{
			this.enabled = enabled;
			this.postProcessors = postProcessors;

			unit.EffectProperties.DensityMapTexture = densityMapTexture;
			unit.EffectProperties.DensityMapSampler = densityMapSampler;
			unit.EffectProperties.StepCount = StepCount;
			// Premultiply scales RGB by alpha before alpha is dropped. For example, a FogColor of
			// (0.5,0.5,0.5,0.5) is stored as (0.25,0.25,0.25), and the default SunColor (1,1,0,1)
			// stays (1,1,0).
			unit.EffectProperties.Settings.FogColor = Color4.Premultiply(FogColor).ToVector3();
			unit.EffectProperties.Settings.fogDensity = FogDensity;
			unit.EffectProperties.Settings.FogStart = FogStart;
			unit.EffectProperties.Settings.SunColor = Color4.Premultiply(SunColor).ToVector3();
			unit.EffectProperties.Settings.sunDirection = sunDirection;
			unit.EffectProperties.Settings.volumeFactor = volumdDensityFactor;
			// The unit receives the transpose of the given transform, not the transform itself.
			unit.EffectProperties.Settings.VolumeDensityTransform = Matrix.Transpose(densityMapTransform);
			
			return Call;
		}

		public void Call(IScenePostProcessorRegisterContext context)
		{
			// Upstream processors register before this unit, regardless of enabled.
			postProcessors.ApplyAll(context);	

			if (enabled)
			{

				context.Register(this.unit);
			}
		}

		public void Dispose()
		{
			unit.Dispose();
		}
	}

}
