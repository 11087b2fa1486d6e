// Stand-in for FeralTic's DX11SwapChain (the FeralTic DX11 layer, see README.md): the swap chain of
// a window, its back buffer drawn into through RenderView, sized to the window's client area.
using System;
using System.Windows.Forms;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    public class DX11SwapChain : IDxRenderTarget, IDisposable
    {
        private readonly DxDevice device;
        private readonly IntPtr handle;
        private readonly SwapChain swapChain;

        private DX11SwapChain(DxDevice device, IntPtr handle, Format format, SampleDescription sampleDescription)
        {
            this.device = device;
            this.handle = handle;
            var size = ClientSize();
            swapChain = new SwapChain(device.Factory, device.Device, new SwapChainDescription
            {
                ModeDescription = new ModeDescription(size.Width, size.Height, new Rational(60, 1), format),
                SampleDescription = sampleDescription,
                Usage = Usage.RenderTargetOutput,
                BufferCount = 1,
                OutputHandle = handle,
                IsWindowed = true,
                SwapEffect = SwapEffect.Discard
            });
            CreateView();
        }

        public static DX11SwapChain FromHandle(DxDevice device, IntPtr handle)
        {
            return FromHandle(device, handle, Format.R8G8B8A8_UNorm, new SampleDescription(1, 0));
        }

        public static DX11SwapChain FromHandle(DxDevice device, IntPtr handle, Format format, SampleDescription sampleDescription)
        {
            return new DX11SwapChain(device, handle, format, sampleDescription);
        }

        public Texture2D Resource { get; private set; }

        public RenderTargetView RenderView { get; private set; }

        public int Width { get { return Resource.Description.Width; } }

        public int Height { get { return Resource.Description.Height; } }

        public void Present(int syncInterval, PresentFlags flags)
        {
            swapChain.Present(syncInterval, flags);
        }

        /// <summary>Follows the window's client size (at least 1x1).</summary>
        public void Resize()
        {
            var size = ClientSize();
            RenderView.Dispose();
            swapChain.ResizeBuffers(1, size.Width, size.Height, Format.Unknown, SwapChainFlags.None);
            CreateView();
        }

        public void Dispose()
        {
            RenderView.Dispose();
            swapChain.Dispose();
        }

        private void CreateView()
        {
            Resource = Texture2D.FromSwapChain<Texture2D>(swapChain, 0);
            RenderView = new RenderTargetView(device.Device, Resource);
        }

        private System.Drawing.Size ClientSize()
        {
            var control = Control.FromHandle(handle);
            var size = control != null ? control.ClientSize : new System.Drawing.Size(1, 1);
            return new System.Drawing.Size(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
        }
    }
}
