/*
 * Renders a spread of layer delegates into an offscreen color texture with a depth buffer, and
 * returns read views of both. RenderToTexture keeps its render target, depth stencil, views and
 * two frame buffers across calls. It rebuilds them through Dispose when format, width or height
 * change. Each call sets the layer context's size and view and pushes the given camera or an
 * internal default one. It then clears, pushes a frame buffer, renders all layers, and pops in
 * reverse order.
 */
using System;
using SeldaVik;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

using SharpDX;
using DXGI = SharpDX.DXGI;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class TextureRendererWithObjectID : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;

		Direct3D11GraphicsContext graphicsContext;

		LayerRenderer.RenderLayerContext layerContext;

		#region RenderTarget
		private FrameBuffer frameBuffer;
		private FrameBuffer noDepthFrameBuffer;

		private RenderTarget2d renderTarget;
		private Texture2dRenderView renderView;
		private Texture2DReadView readView;

		private DepthStencil2d depthStencil;
		private Texture2dDepthView depthView;
		private Texture2DReadView depthReadView;
		#endregion

		Camera defaultCamera = new Camera();

		public TextureRendererWithObjectID(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			// The device's graphics context is kept, and one RenderLayerContext is reused for
			// every call.
			this.graphicsContext = graphicsDevice.GraphicsContext;
			this.layerContext = new LayerRenderer.RenderLayerContext(this.graphicsDevice, graphicsContext);
		}

		[Metadata("flt.library.graphics.direct3d11.renderers.textureRendererWithDepth", "RenderTextureDepth", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2DReadView RenderToTexture(
			Spread<LayerRenderer.RenderLayerDelegate> renderLayers,
			Color4 clearColor,
			[Default(true)]
			bool enableDepth,
			[Default(1280)]
			int width,
			[Default(720)]
			int height,
			[Default(true)]
			bool autoAspect,
			[Default(DXGI.Format.R8G8B8A8_UNorm)]
			DXGI.Format format,
			Camera camera,
			out Texture2DReadView depthBufferView)
		{
			// Check if we need to recreate the render target
			if (renderView != null)
			{
				// Example: a 1280x720 target called with width 1920 is rebuilt at 1920x720. An
				// unchanged size and format reuse every resource, so the same view objects are
				// returned.
				if (renderTarget.Format != format || renderTarget.Size.Width != width || renderTarget.Size.Height != height)
				{
					// Dispose sets renderView to null, which makes the next check rebuild
					// everything.
					Dispose();
				}
			}

			if (renderView == null)
			{
                                renderTarget = RenderTarget2d.SingleMip(graphicsDevice, new Size2(width, height), format, false);
				renderView = renderTarget.AcquireRenderView();
				readView = renderTarget.AcquireReadView();

				// R24G8 typeless storage lets one resource serve as both a depth view and a shader
				// read view. Reading it as R24_UNorm_X8_Typeless exposes the 24 depth bits.
				depthStencil = DepthStencil2d.FromTextureReadWrite(renderTarget, TypelessDepthFormat.R24G8_Typeless);
				depthView = depthStencil.AcquireDepthView();
				depthReadView = depthStencil.AcquireReadView(DXGI.Format.R24_UNorm_X8_Typeless);

				// Two frame buffers over the same color view let enableDepth change per call
				// without a rebuild.
				frameBuffer = new FrameBuffer(depthView, renderView);
				noDepthFrameBuffer = new FrameBuffer(renderView);
			}

			layerContext.AttachData();
			layerContext.SetFrameBufferSize(new Size2(width, height));
			layerContext.RenderView = renderView;

			// A given camera with AutoAspectRatio gets its ratio overwritten for this render and
			// restored afterwards from aspectSave. For 1280x720 it becomes about 1.778.
			bool hack = false;
			float aspectSave = 1.0f;
			if (camera != null)
			{
				if (camera.AutoAspectRatio)
				{
					aspectSave = camera.AspectRatio;
					camera.AspectRatio = (float)width / (float)height;
					hack = true;
				}
				layerContext.PushCamera(camera);
			}
			else
			{
				// With no camera, autoAspect gives the default camera width divided by height, or
				// else 1.0. A given camera ignores autoAspect.
				if (autoAspect)
				{
					defaultCamera.AspectRatio = (float)width / (float)height;
				}
				else
				{
					defaultCamera.AspectRatio = 1.0f;
				}
				layerContext.PushCamera(defaultCamera);
			}

			// The color target is always cleared. Depth is cleared to 1.0 and stencil to 0 only
			// when the pushed frame buffer includes the depth view.
			graphicsContext.ClearRenderTarget(renderView, ref clearColor);

			if (enableDepth)
			{
				graphicsContext.ClearDepth(depthView, 1.0f, 0);
				graphicsContext.PushFrameBuffer(frameBuffer);
			}
			else
			{
				graphicsContext.PushFrameBuffer(noDepthFrameBuffer);
			}
			renderLayers.RenderAll(layerContext);
			graphicsContext.PopFrameBuffer();

			// Both branches pop the camera pushed above, and only a caller's auto-aspect camera
			// gets its old ratio back.
			if (camera != null)
			{
				layerContext.PopCamera();

				if (hack)
				{
					camera.AspectRatio = aspectSave;
				}
			}
			else
			{
				layerContext.PopCamera();
			}

			// The depth view is returned even when enableDepth is false; in that case this call
			// neither cleared nor wrote it.
			depthBufferView = depthReadView;
			return readView;
		}

		#region IDisposable
		/// <summary>
		/// Each released field is set to null, and a null renderView is what RenderToTexture checks
		/// to rebuild.
		/// </summary>
		public void Dispose()
		{
			if (renderView != null)
			{
				renderView.Dispose();
				renderView = null;
			}
			if (depthReadView != null)
			{
				depthReadView.Dispose();
				depthReadView = null;
			}
			if (renderTarget != null)
			{
				renderTarget.Dispose();
				renderTarget = null;
			}

			if (readView != null)
			{
				readView.Dispose();
				readView = null;
			}
			if (depthStencil != null)
			{
				depthStencil.Dispose();
				depthStencil = null;
			}
			if (depthView != null)
			{
				depthView.Dispose();
				depthView = null;
			}
		}
		#endregion
	}
}
