/*
 * Pairs a window swap chain with a Direct2D bitmap that wraps its back buffer, so Direct2D can
 * draw into the same surface the Direct3D views target. The constructor checks for BGRA support
 * and creates the swap chain, then the bitmap. Resize and Dispose release the bitmap first,
 * because it holds the back buffer surface that must be let go before the buffers are resized or
 * released.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Utilities = SeldaVik.Core.Utilities;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
namespace SeldaVik.Graphics.Direct3D11
{
    public class SwapchainWithDirect2DSupport : IDisposable
    {
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private readonly IntPtr controlHandle;
		private readonly DeviceContext deviceContext;
		private SwapChainTexture2d swapChain = null;
		private SharpDX.Direct2D1.Bitmap1 swapchainBitmap = null;

		public FrameBufferView FrameBufferView { get => swapChain.FrameBufferView; }
		public Texture2dRenderView RenderView { get => swapChain.RenderView; }
		public SharpDX.Direct2D1.Bitmap1 SurfaceBitmap { get => swapchainBitmap; }		
		
		public SwapchainWithDirect2DSupport(Direct3D11GraphicsDevice graphicsDevice, IntPtr controlHandle, DeviceContext deviceContext, bool flipSequential)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			if (deviceContext == null)
			{
				throw new ArgumentNullException("deviceContext");
			}
			// Direct2D drawing on a Direct3D surface needs a device created with BGRA support.
			if (!graphicsDevice.HasBGRASupport)
			{
				throw new ArgumentException("device", "Device should have bgra support flag to allow render target interop");
			}

			this.graphicsDevice = graphicsDevice;
			this.controlHandle = controlHandle;
			this.deviceContext = deviceContext;

			CreateSwapchain(flipSequential);
			CreateViews();
		}

		private void ControlResized(object sender, EventArgs e)
		{
			Resize();
		}

		public void AttachTarget()
		{
			deviceContext.Target = swapchainBitmap;
			// The transform is reset so drawing starts in untransformed back buffer pixel
			// coordinates.
			deviceContext.Transform = Matrix3x2.Identity;
		}
		public void DetachTarget()
		{
			deviceContext.Target = null;			
		}

		public void Present(bool verticalSync)
		{
			swapChain.Present(verticalSync);
		}

		public void Resize()
		{			
			DisposeViews();
			swapChain.Resize();
			CreateViews();
		}

		public void Dispose()
		{
			DisposeViews();

			Utilities.SafeDispose(ref swapChain);
		}

		private void CreateSwapchain(bool flipSequential)
		{
			// The bitmap built in CreateViews assumes a B8G8R8A8 back buffer.
			swapChain = graphicsDevice.ResourceFactory.CreateSwapchainFromhandle(controlHandle, MsaaSampleCount.One, flipSequential, true);
		}

		private void CreateViews()
		{
			using (Texture2D backBuffer = swapChain.NativeSwapchain.GetBackBuffer<Texture2D>(0))
			using (Surface dxSurface = backBuffer.QueryInterface<Surface>())
			{
				SharpDX.Direct2D1.BitmapProperties1 bitmapProperties = new BitmapProperties1
				{
					BitmapOptions = BitmapOptions.Target | BitmapOptions.CannotDraw,
					PixelFormat = new PixelFormat(Format.B8G8R8A8_UNorm, SharpDX.Direct2D1.AlphaMode.Ignore),
					DpiX = 96,
					DpiY = 96
				};

				swapchainBitmap = new SharpDX.Direct2D1.Bitmap1(deviceContext, dxSurface, bitmapProperties);
			}
		}

		private void DisposeViews()
		{
			//reset current render state
			graphicsDevice.GraphicsContext.CleareState();
			graphicsDevice.GraphicsContext.FlushCommandList();

			// The bitmap is released only after the context state has been reset and flushed;
			// Resize depends on it being gone before the swap chain's buffers are resized.
			Utilities.SafeDispose(ref swapchainBitmap);						
		}
	}
}
