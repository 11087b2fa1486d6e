/*
 * Owns a DXGI swap chain plus a render target view and a frame buffer view over its first back
 * buffer, created either for a window handle or for composition. The render view holds a back
 * buffer reference. Both Resize overloads therefore release that view before ResizeBuffers and
 * rebuild both views afterwards. Dispose likewise releases the view before the swap chain.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
	public class SwapChainTexture2d : IDisposable
    {
		private SwapChain swapChain;
		private Texture2dRenderView renderView;
		private FrameBufferView frameBufferView;

		public Texture2dRenderView RenderView => renderView;
		public FrameBufferView FrameBufferView => frameBufferView;
		public SwapChain NativeSwapchain { get => swapChain; }

		private SwapChainTexture2d(SwapChain swapChain)
		{
			this.swapChain = swapChain;

			// The back buffer reference taken here is released when the using ends; the render
			// view keeps its own reference through QueryInterface in its constructor.
			using (Texture2D backBuffer = this.swapChain.GetBackBuffer<Texture2D>(0))
			{
				renderView = new Texture2dRenderView(backBuffer, new ResourceTracker());
			}
			frameBufferView = new FrameBufferView(renderView);

		}

		public static SwapChainTexture2d FromHandle(Device device, IntPtr outputHandle, MsaaSampleCount sampleCount, bool flipSequential, bool preferBgra)
		{
			Format format = preferBgra ? Format.B8G8R8A8_UNorm : Format.R8G8B8A8_UNorm;
			// A mode width and height of 0 make DXGI take the size from the window's client area.
			SwapChainDescription scDesc = new SwapChainDescription
			{
				BufferCount = 2, 
				ModeDescription = new ModeDescription(0, 0, new Rational(60, 1), format), 
				IsWindowed = true, 
				OutputHandle = outputHandle,
				SampleDescription = sampleCount.GetSampleDescription(), 
				SwapEffect = flipSequential ? SwapEffect.FlipSequential : SwapEffect.Discard,
				Usage = Usage.RenderTargetOutput,
				Flags = SwapChainFlags.None	
			};

			// The factory is reached through the device's adapter, so the swap chain comes from
			// the same factory as the device; both interfaces are released once the swap chain
			// exists.
			using (SharpDX.DXGI.Device3 device3 = device.QueryInterface<SharpDX.DXGI.Device3>())
			using (SharpDX.DXGI.Factory3 factory3 = device3.Adapter.GetParent<Factory3>())
			{
				return new SwapChainTexture2d(new SwapChain(factory3, device, scDesc));
			}
		}

		public static SwapChainTexture2d CreateForComposition(SharpDX.Direct3D11.Device device, Size2 size, bool enableAlphaBlending)
		{
			// A composition swap chain has no window to take its size from, so width and height
			// are given explicitly and a flip model is used; premultiplied alpha is chosen only
			// when blending is enabled.
			SwapChainDescription1 desc = new SwapChainDescription1()
			{
				AlphaMode = enableAlphaBlending ? AlphaMode.Premultiplied : AlphaMode.Ignore,
				BufferCount = 2,
				Format = Format.R8G8B8A8_UNorm,
				Height = size.Height,
				Width = size.Width,
				SampleDescription = new SampleDescription(1, 0),
				Scaling = Scaling.Stretch,
				Stereo = false,
				SwapEffect = SwapEffect.FlipSequential,
				Usage = Usage.RenderTargetOutput
			};

			using (SharpDX.DXGI.Device3 device3 = device.QueryInterface<SharpDX.DXGI.Device3>())
			using (SharpDX.DXGI.Factory3 factory3 = device3.Adapter.GetParent<Factory3>())
			{
				return new SwapChainTexture2d(new SwapChain1(factory3, device, ref desc));
			}
		}

		public void Resize(Size2 size)
		{
			if (renderView != null)
			{
				renderView.Dispose();
			}

			// A buffer count of 0 and Format.Unknown keep the existing count and format, so only
			// the size changes.
			swapChain.ResizeBuffers(
				0,
				size.Width,
				size.Height,
				Format.Unknown,
				SwapChainFlags.None);

			using (Texture2D backBuffer = swapChain.GetBackBuffer<Texture2D>(0))
			{
				renderView = new Texture2dRenderView(backBuffer, new ResourceTracker());
			}
			frameBufferView = new FrameBufferView(renderView);
		}

		public void Resize()
		{
			ReleaseView();

			// A width and height of 0 resize the buffers to the current client area of the output
			// window.
			swapChain.ResizeBuffers(
				0,
				0,
				0,
				Format.Unknown,
				SwapChainFlags.None);

			using (Texture2D backBuffer = swapChain.GetBackBuffer<Texture2D>(0))
			{
				renderView = new Texture2dRenderView(backBuffer, new ResourceTracker());
			}
			frameBufferView = new FrameBufferView(renderView);
		}

		public void Present(bool verticalSync)
		{
			// A sync interval of 1 waits for one vertical blank; 0 presents at once.
			swapChain.Present(verticalSync ? 1 : 0, PresentFlags.None);
		}

		private void ReleaseView()
		{
			Utilities.SafeDispose(ref renderView);
		}

		public void Dispose()
		{
			ReleaseView();
			Utilities.SafeDispose(ref swapChain);
		}
	}
}
