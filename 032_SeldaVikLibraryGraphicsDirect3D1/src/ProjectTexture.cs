/*
 * A scene post-processor that projects a texture from a camera's view. The Apply operator stores
 * the enabled flag and the upstream post-processors, copies the settings into a
 * ProjectTextureUnit, and returns Call as the delegate. When Call runs, it runs the upstream
 * processors first and then registers the unit if it is enabled, so the processors chain in the
 * order they are connected.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class ProjectTexture : IDisposable
	{
		private ProjectTextureUnit unit;
		private bool enabled;
		private Spread<ScenePostProcessorDelegate> postProcessors;

		public ProjectTexture(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			unit = new ProjectTextureUnit(graphicsDevice);
		}


		[OperatorAttribute(false)]
		[MetadataAttribute("flt.library.graphics.direct3d11.scene.postprocessing.projecttexture", "ProjectTexture", "Direct3D11",
			Author = "node_author", HeaderKey = "layers", SubCategory = "Scene.PostProcessor")]
		public ScenePostProcessorDelegate Apply(Spread<ScenePostProcessorDelegate> postProcessors, [Default(true)] bool enabled,RenderState renderState, Texture2dReadView inputTexture, Camera camera, bool clampBorder, Color4 clampBorderColor, [Default(new float[] { 0.0f, -1.0f, 0.0f })] Vector3 customDirection, bool useNormalTexture=false, float NormalAttenuationFactor=0f,bool useCustomDirection=false,bool flipCameraDirection=false, float maximumZ=100)
		{
			
			this.enabled = enabled;
			this.postProcessors = postProcessors;

			
			unit.EffectProperties.RenderState = renderState;
			unit.EffectProperties.BorderClamp = clampBorder;
			unit.EffectProperties.BorderColor = clampBorderColor;
			unit.EffectProperties.InputTexture = inputTexture;
			unit.EffectProperties.MaximumZ = maximumZ;

			unit.EffectProperties.UseNormalTexture = useNormalTexture;
			unit.EffectProperties.NormalAttenuationFactor = NormalAttenuationFactor;

			// The explicit direction wins. Otherwise the camera direction is used, falling back to
			// customDirection when there is no camera. The flip applies to either of these two.
			// For example, with no camera, flip set and the default (0,-1,0), the result is
			// (0,1,0).
			if (useCustomDirection)
				unit.EffectProperties.CameraDirection = customDirection;
			else
			{
				unit.EffectProperties.CameraDirection = (camera != null ? camera.Direction : customDirection);
				if (flipCameraDirection)
					unit.EffectProperties.CameraDirection = -unit.EffectProperties.CameraDirection;
			}

			
			// View times projection, following SharpDX's row-vector order. Without a camera, the
			// identity matrix is used.
			unit.EffectProperties.ProjectionMatrix = (camera!=null ? camera.ViewMatrix * camera.ProjectionMatrix: Matrix.Identity);

			return Call;
		}

		public void Call(IScenePostProcessorRegisterContext context)
		{
			// Upstream processors register before this one even when enabled is false, so
			// disabling only skips this unit.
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
