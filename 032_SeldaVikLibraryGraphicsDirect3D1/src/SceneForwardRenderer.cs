/*
 * Renders a scene into an offscreen texture with forward shading, in order: an optional depth
 * prepass, an opaque pass, a transparent pass, post-processing, then editor layers. The frame
 * buffer is cached between calls and rebuilt only when its size, sample count or color format
 * changes. The camera binder, the culled scene lights and the environment and irradiance maps are
 * bound around the opaque passes. When a control state has been injected, the control's size
 * overrides the requested width and height. The call returns either the last post-process texture
 * or the frame buffer's color view, and both paths also output the depth views.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Input;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{		
	[ServiceImporter]
	public class SceneForwardRenderer : IDisposable
	{
		/// <summary>
		/// Set through the Control event sink; while it is non-null, the attached control's size
		/// replaces the width and height arguments on every call.
		/// </summary>
		private IFlareControlState controlState;
		private readonly CameraBinder cameraBinder = new();

		private Direct3D11GraphicsDevice graphicsDevice;
		private Direct3D11GraphicsContext graphicsContext;
		private RenderLayerContext layerContext;
		private SceneLightProcessor lightProcessor;
		private ScenePostProcessorRegisterContext postProcessorRegister;
		private ScenePostProcessorContext postProcessorContext;
		private ForwardFrameBuffer frameBuffer;
		/// <summary>
		/// Used whenever no camera is passed, so camera binding and light culling always have a
		/// camera.
		/// </summary>
		private Camera defaultCamera = new Camera();

		[EventSink]
		public IFlareControlState Control
		{
			set
			{
				controlState = value;
			}
		}

		/// <summary>
		/// Creates the layer context, light processor and post-processing helpers, all sharing the
		/// device and its context; a null device throws ArgumentNullException.
		/// </summary>
		public SceneForwardRenderer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			graphicsContext = graphicsDevice.GraphicsContext;

			layerContext = new RenderLayerContext(this.graphicsDevice, graphicsContext);
			lightProcessor = new SceneLightProcessor(this.graphicsDevice);
			postProcessorRegister = new ScenePostProcessorRegisterContext();
			postProcessorContext = new ScenePostProcessorContext(this.graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.renderers.sceneForwardRenderer", "RenderForward", "Direct3D11", SubCategory = "Scene", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView RenderSceneToTexture(Spread<RenderLayerDelegate> opaqueLayers, Spread<RenderLayerDelegate> transparentLayers, Spread<RenderLayerDelegate> editorLayers,
			[Default(1280)] int width, [Default(720)] int height,
			[Default(true)] bool autoAspect,
			[Default(MsaaSampleCount.One)] MsaaSampleCount sampleCount,
			SceneRenderOptions renderOptions, 
			Camera? camera,
			[DataCollector] IReadOnlyList<Light> lights,
			Texture2dReadView? environmentMap,
			Texture2dReadView? irradianceMap,
			[DataCollector] IReadOnlyList<ScenePostProcessorDelegate> postProcessors,
			[Default(true)] bool autoOrderPostProcessors, 
			[Order(1)] out Texture2dReadView? depthTexture,
			[Order(2)] out Texture2dDepthView? readOnlyDepthTexture)
		{
			// The cast truncates fractional sizes; for example, a control width of 1280.6 gives
			// 1280.
			width = controlState is not null ? (int)controlState.AttachedControl.Size.Width : width;
			height = controlState is not null ? (int)controlState.AttachedControl.Size.Height : height;

			// A change of PreferHdr between calls changes the format and so forces the frame
			// buffer rebuild below.
			Format colorFormat = renderOptions.PreferHdr ? Format.R16G16B16A16_Float : Format.R8G8B8A8_UNorm;
			
			camera = camera ?? defaultCamera;

            // For example, a resize from 1280x720 to 1920x1080, or a different MSAA count,
            // disposes the old buffer so that the next check allocates a matching one.
            if (frameBuffer is not null)			
				if (frameBuffer.Size.Width != width || frameBuffer.Size.Height != height || frameBuffer.SampleCount != sampleCount || colorFormat != frameBuffer.Format)
					Core.Utilities.SafeDispose(ref frameBuffer);			

			if (frameBuffer is null)
				frameBuffer = new ForwardFrameBuffer(graphicsDevice, new Size2(width, height), sampleCount, true, colorFormat);

			layerContext.AttachData();
			layerContext.SetFrameBufferSize(new Size2(width, height));
			layerContext.RenderView = frameBuffer.RenderView;
			cameraBinder.Begin(layerContext, camera, frameBuffer.Size, autoAspect);
			// Lights are culled against the camera frustum before they are written for the opaque
			// passes.
			lightProcessor.ApplyCulledLights(lights, camera.Frustum);

			lightProcessor.Attach(graphicsContext);
			lightProcessor.Write(graphicsContext);

			graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicFilterWrap), 15, ResourceBindingStageFlags.Pixel);
			if (environmentMap is not null)            
				graphicsContext.ResourceBindings.AttachTextureReadView(environmentMap, 80, ResourceBindingStageFlags.Pixel);            
			if (irradianceMap is not null)			
				graphicsContext.ResourceBindings.AttachTextureReadView(irradianceMap, 81, ResourceBindingStageFlags.Pixel);

			// The prepass draws opaque layers in the Depth phase and clears depth to 1.
			if (renderOptions.EnableDepthPrepass)
			{
                frameBuffer.BeginDepthPass(layerContext.GraphicsContext, 1f);
				layerContext.RenderPhase = RenderPhaseType.Depth;
				opaqueLayers.RenderAll(layerContext);
				frameBuffer.EndPass(graphicsContext);
			}

			// After a prepass, depth is not cleared again and DepthOnlyRead is pushed, so the
			// opaque pass tests against the prepass depth without overwriting it; without a
			// prepass, depth is cleared to 1 here.
			float? clearDepth = 1f;
			if (renderOptions.EnableDepthPrepass)
			{
				clearDepth = null;
				graphicsContext.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.DepthOnlyRead));
			}
			frameBuffer.BeginPass(layerContext.GraphicsContext, Color4.Black, clearDepth);
			layerContext.RenderPhase = RenderPhaseType.ForwardOpaque;
			opaqueLayers.RenderAll(layerContext);
			frameBuffer.EndPass(graphicsContext);

			// This pops the state pushed for the prepass case, so both conditions must stay the
			// same or the state stack goes out of balance.
			if (renderOptions.EnableDepthPrepass)
				graphicsContext.PopState();

			// Lights and both maps are unbound after the opaque pass, so the transparent and
			// editor layers render without them.
			lightProcessor.Detach(graphicsContext);
			graphicsContext.ResourceBindings.DetachResourceReadView(80, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.DetachResourceReadView(81, ResourceBindingStageFlags.Pixel);

			// Null clear values keep the opaque color and depth, and DepthOnlyRead lets
			// transparent surfaces be depth-tested without hiding each other.
			if (transparentLayers is not null && transparentLayers.Count > 0)
			{
				frameBuffer.BeginPass(graphicsContext, null, null);
				layerContext.RenderPhase = RenderPhaseType.ForwardTransparent;

				graphicsContext.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.DepthOnlyRead));
				transparentLayers.RenderAll(layerContext);
				graphicsContext.PopState();
				
				frameBuffer.EndPass(graphicsContext);
			}

			// When any post-processor is registered, editor layers are drawn over the post-processed
			// result.
			this.postProcessorRegister.BeginCollect(postProcessors);
			var commands = postProcessorRegister.Commands;
			if (commands.Count > 0)
			{
				// Post-processors receive the scene's color, depth, stencil and read-only depth
				// views.
				postProcessorContext.SetSceneResult(camera, frameBuffer.ReadView, frameBuffer.DepthReadView, frameBuffer.StencilReadView, frameBuffer.ReadonlyDepthView);
				postProcessorContext.Apply(postProcessorRegister.Commands, autoOrderPostProcessors);

				if (editorLayers is not null && editorLayers.Count > 0)
				{
					// Editor layers draw into the last post-process output while testing against
					// the scene's depth buffer.
					graphicsContext.PushFrameBuffer(FrameBuffer.FromDepthAndRenderViews(frameBuffer.DepthView, postProcessorContext.LastWriteView));
					layerContext.RenderPhase = RenderPhaseType.Editor;
					editorLayers.RenderAll(layerContext);
					graphicsContext.PopFrameBuffer();
				}

				// The camera binder is ended in both branches before returning, matching the Begin
				// call made earlier.
				cameraBinder.End(layerContext, camera);

				depthTexture = frameBuffer.DepthReadView;
				readOnlyDepthTexture = frameBuffer.ReadonlyDepthView;

				return postProcessorContext.CurrentTexture;
			}
			else
            {
				// With no post-processors, editor layers draw straight into the frame buffer,
				// keeping its contents because the clear values are null.
				if (editorLayers is not null && editorLayers.Count > 0)
				{
					frameBuffer.BeginPass(graphicsContext, null, null);
					layerContext.RenderPhase = RenderPhaseType.Editor;
					editorLayers.RenderAll(layerContext);
					frameBuffer.EndPass(graphicsContext);
				}

				cameraBinder.End(layerContext, camera);

				depthTexture = frameBuffer.DepthReadView;
				readOnlyDepthTexture = frameBuffer.ReadonlyDepthView;

                return frameBuffer.ReadView;
			}
		}

		/// <summary>
		/// Releases the cached frame buffer and the light processor.
		/// </summary>
		public void Dispose()
		{	
			Core.Utilities.SafeDispose(ref frameBuffer);
            Core.Utilities.SafeDispose(ref lightProcessor);
        }

	}
}
