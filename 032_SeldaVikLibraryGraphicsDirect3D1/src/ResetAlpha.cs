/*
 * A scene post-processor that resets alpha using either a depth or a stencil reference. Apply
 * stores the settings in a ResetAlphaUnit and returns Call. Call runs the upstream post-processors
 * first and then registers the unit only when it is enabled.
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
	public class ResetAlpha : IDisposable
	{
		private ResetAlphaUnit unit;
		private bool enabled;
		private Spread<ScenePostProcessorDelegate> postProcessors;

		public ResetAlpha(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			unit = new ResetAlphaUnit(graphicsDevice);
		}
		

		[OperatorAttribute(false)]
		[MetadataAttribute("flt.library.graphics.direct3d11.scene.postprocessing.resetalpha", "ResetAlpha", "Direct3D11",
			Author = "node_author", HeaderKey = "layers", SubCategory = "Scene.PostProcessor")]
		public ScenePostProcessorDelegate Apply(Spread<ScenePostProcessorDelegate> postProcessors, [Default(true)] bool enabled,ResetAlphaUnit.Mode mode=ResetAlphaUnit.Mode.Stencil, float depthReference=1,int stencilReference=0)
		{
			this.enabled = enabled;
			this.postProcessors = postProcessors;

			unit.EffectProperties.Mode = mode;
			unit.EffectProperties.DepthReference = depthReference;
			// The operator takes an int but the unit stores a uint. In an unchecked context, a
			// negative input wraps, so -1 becomes 4294967295.
			unit.EffectProperties.StencilReference =(uint) stencilReference;

			return Call;
		}

		public void Call(IScenePostProcessorRegisterContext context)
		{
			// Upstream processors register first whether or not this one is enabled.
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
