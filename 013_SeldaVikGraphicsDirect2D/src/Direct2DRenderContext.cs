using SharpDX.Direct2D1;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// The Direct2D device and device context built on the DXGI interface of the shared Direct3D
    /// 11 device, so Direct2D draws into the textures of that device.
    /// </summary>
    public class Direct2DRenderContext
    {
        public Direct2DRenderContext(SharpDX.DXGI.Device dxgiDevice)
        {
            var device = new SharpDX.Direct2D1.Device(dxgiDevice);
            this.DeviceContext = new SharpDX.Direct2D1.DeviceContext(device, DeviceContextOptions.None);
        }

        public SharpDX.Direct2D1.DeviceContext DeviceContext { get; private set; }

        /// <summary>
        /// Wraps a DXGI surface of the device as a bitmap Direct2D can draw into (not read from).
        /// </summary>
        public Bitmap1 CreateBitmap(Surface surface, Format format, bool ignoreAlpha)
        {
            var properties = new BitmapProperties1
            {
                PixelFormat = new PixelFormat(format, ignoreAlpha ? SharpDX.Direct2D1.AlphaMode.Ignore : SharpDX.Direct2D1.AlphaMode.Premultiplied),
                BitmapOptions = BitmapOptions.Target | BitmapOptions.CannotDraw,
                DpiX = 96,
                DpiY = 96
            };
            return new Bitmap1(this.DeviceContext, surface, properties);
        }
    }
}
