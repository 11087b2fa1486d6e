/*
 * Binds a DXGI swapchain to a WinForms control's window handle and exposes its back buffer two
 * ways: as a Direct3D11 texture with a render target view, and as a Direct2D target bitmap on the
 * same surface. Construction creates the swapchain and then the views. From then on every control
 * Resize event disposes the views, resizes the buffers and rebuilds them, so any Texture,
 * RenderView or SurfaceBitmap obtained earlier is disposed after a resize. A Direct2D frame runs
 * AttachTarget, drawing, DetachTarget, then Present. Dispose unhooks the resize handler and
 * releases the views before the swapchain.
 */
using System;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
using Factory = SharpDX.DXGI.Factory;


namespace SeldaVik.UIKit
{
    /// <summary>
    /// Provides ready-to-use DXGI swapchain buffer and D2D target bitmap.
    /// </summary>
    public class SwapchainRenderTarget : IDisposable
    {
        private readonly Factory dxgiFactory;
        private readonly Device device;
        private readonly Control control;
        private readonly DeviceContext deviceContext;

        private SwapChain swapchain;
        private Texture2D swapchainTexture;
        private RenderTargetView swapchainRenderView;
        private Surface swapchainSurface;
        private Bitmap1 swapchainBitmap;

        public Texture2D Texture => swapchainTexture;

        public RenderTargetView RenderView => swapchainRenderView;

        public Bitmap1 SurfaceBitmap => swapchainBitmap;

        /// <summary>
        /// Initialize new swapchain render target.
        /// </summary>
        /// <param name="dxgiFactory"></param>
        /// <param name="device"></param>
        /// <param name="control">Windows form control to work with</param>
        /// <param name="deviceContext"></param>
        /// <param name="flipSequential">True to use the flip model, false to discard prior buffers</param>
        public SwapchainRenderTarget(Factory dxgiFactory, Device device, Control control, DeviceContext deviceContext, bool flipSequential)
        {
            if (dxgiFactory == null) throw new ArgumentNullException(nameof(dxgiFactory));
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (control == null) throw new ArgumentNullException(nameof(control));
            if (deviceContext == null) throw new ArgumentNullException(nameof(deviceContext));
            // Without BGRA support the Direct2D bitmap cannot be created over the B8G8R8A8
            // swapchain surface, so the flag is checked before anything is built.
            if (!device.CreationFlags.HasFlag(DeviceCreationFlags.BgraSupport)) throw new ArgumentException("Device should have bgra support flag to allow render target interop", nameof(device));

            this.dxgiFactory = dxgiFactory;
            this.device = device;
            this.control = control;
            this.deviceContext = deviceContext;

            // CreateViews reads buffer 0 of the swapchain, so it must run after CreateSwapchain.
            CreateSwapchain(flipSequential);
            CreateViews();

            // The handler is attached only after the views exist, so the first Resize always has
            // views to dispose.
            this.control.Resize += ControlResized;
        }

        private void ControlResized(object sender, EventArgs e)
        {
            Resize();
        }

        /// <summary>
        /// Set current d2d context target to swapchain bitmap
        /// </summary>
        public void AttachTarget()
        {
            deviceContext.Target = swapchainBitmap;
            // Resetting to identity keeps a transform left from earlier drawing from carrying into
            // this target.
            deviceContext.Transform = Matrix3x2.Identity;
        }

        /// <summary>
        /// Release d2d context target
        /// </summary>
        public void DetachTarget()
        {
            deviceContext.Target = null;
        }

        /// <summary>
        /// Flip swapchain buffers
        /// </summary>
        public void Present(bool verticalSync)
        {
            // A sync interval of 1 waits for one vertical blank, while 0 presents without waiting.
            swapchain.Present(verticalSync ? 1 : 0, PresentFlags.None);
        }

        public void Dispose()
        {
            // swapchain is set to null below, so a second Dispose call does nothing.
            if (swapchain != null)
            {
                control.Resize -= ControlResized;
                DisposeViews();

                swapchain.Dispose();
                swapchain = null;
            }
        }

        private void Resize()
        {
            DisposeViews();

            // Zero counts and sizes with Format.Unknown keep the current buffer count and format
            // and take the new size from the window's client area. DXGI requires every reference
            // to the old buffers to be released first, which DisposeViews does.
            swapchain.ResizeBuffers(0, 0, 0, Format.Unknown, SwapChainFlags.None);

            CreateViews();
        }

        private void CreateSwapchain(bool flipSequential)
        {
            // The flip effect needs at least two buffers, so flipSequential selects two buffers
            // with FlipDiscard, and false selects one buffer with Discard. The format matches the
            // Direct2D bitmap's pixel format in CreateViews.
            SwapChainDescription swapchainDesc = new SwapChainDescription
            {
                BufferCount = flipSequential ? 2 : 1,
                ModeDescription = new ModeDescription(control.ClientSize.Width, control.ClientSize.Height, new Rational(60, 1), Format.B8G8R8A8_UNorm),
                IsWindowed = true,
                OutputHandle = control.Handle,
                SampleDescription = new SampleDescription(1, 0),
                SwapEffect = flipSequential ? SwapEffect.FlipDiscard : SwapEffect.Discard,
                Usage = Usage.RenderTargetOutput
            };

            swapchain = new SwapChain(dxgiFactory, device, swapchainDesc);
        }

        private void CreateViews()
        {
            // Buffer 0 is the back buffer. The texture, view, surface and bitmap all wrap it and
            // are disposed together in DisposeViews.
            swapchainTexture = Texture2D.FromSwapChain<Texture2D>(swapchain, 0);
            swapchainRenderView = new RenderTargetView(device, swapchainTexture);
            swapchainSurface = swapchainTexture.QueryInterface<Surface>();

            // Target with CannotDraw lets Direct2D render into the bitmap but not use it as a
            // drawing source. At 96 DPI one Direct2D unit is one pixel, so a 800×600 client area
            // is addressed as 800×600 units.
            BitmapProperties1 bitmapProps = new BitmapProperties1
            {
                BitmapOptions = BitmapOptions.Target | BitmapOptions.CannotDraw,
                PixelFormat = new SharpDX.Direct2D1.PixelFormat(Format.B8G8R8A8_UNorm, SharpDX.Direct2D1.AlphaMode.Ignore),
                DpiX = 96.0f,
                DpiY = 96.0f
            };

            swapchainBitmap = new Bitmap1(deviceContext, swapchainSurface, bitmapProps);
        }

        private void DisposeViews()
        {
            // ClearState unbinds the render target view from the pipeline and Flush submits
            // pending work. Clearing the Direct2D target drops its hold on the bitmap. Together
            // these release every outstanding buffer reference so that ResizeBuffers or swapchain
            // disposal can proceed.
            device.ImmediateContext.ClearState();
            device.ImmediateContext.Flush();

            deviceContext.Target = null;

            swapchainRenderView.Dispose();
            swapchainTexture.Dispose();
            swapchainBitmap.Dispose();
            swapchainSurface.Dispose();
        }
    }
}
