/*
 * A scene post-processor that carries tonemapping settings to a TonemapUnit. Apply copies its
 * eleven float parameters onto the unit's effect properties and returns Call. Call runs the
 * upstream post-processors first and then registers the unit if it is enabled, so the unit is
 * always the last of the chain it joins.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class Tonemap : IDisposable
	{
		private TonemapUnit unit;
		private bool enabled;
		private Spread<ScenePostProcessorDelegate> postProcessors;

		public Tonemap(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			unit = new TonemapUnit(graphicsDevice);
		}
		

		[OperatorAttribute(false)]
		[MetadataAttribute("flt.library.graphics.direct3d11.scene.postprocessing.tonemap", "Tonemap", "Direct3D11",
			Author = "node_author", HeaderKey = "layers", SubCategory = "Scene.PostProcessor")]
		public ScenePostProcessorDelegate Apply(Spread<ScenePostProcessorDelegate> postProcessors, [Default(true)] bool enabled, float shoulderStrength=0.23f, float linearStrength=0.33f, float linearAngle=0.1f, float toeStrength=0.2f, float toeNumerator=0.01f, float toeDenominator=0.3f, float linearWhitePointValue = 2.0f, float exposureBias=2f, float InverseGamma=0.45f, float Keying = 0.25f,float Average = 0.5f)
		{
			this.enabled = enabled;
			this.postProcessors = postProcessors;

			// The values are copied field by field, with no checks. They reach the unit here, and
			// Call only decides whether the unit is registered.
			unit.EffectProperties.Average = Average;
			unit.EffectProperties.exposureBias = exposureBias;
			unit.EffectProperties.InverseGamma = InverseGamma;
			unit.EffectProperties.Keying = Keying;
			unit.EffectProperties.linearAngle = linearAngle;
			unit.EffectProperties.linearStrength = linearStrength;
			unit.EffectProperties.linearWhitePointValue = linearWhitePointValue;
			unit.EffectProperties.shoulderStrength = shoulderStrength;
			unit.EffectProperties.toeDenominator = toeDenominator;
			unit.EffectProperties.toeNumerator = toeNumerator;
			unit.EffectProperties.toeStrength = toeStrength;


			return Call;
		}

		public void Call(IScenePostProcessorRegisterContext context)
		{
			// Upstream processors still register when this one is disabled.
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
