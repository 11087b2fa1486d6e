// Stand-in for SharpDX.Direct2D1 (the Direct2D side of the Direct3D 11 device stand-in, see
// README.md): targets, bitmaps and brushes keep what they were made from; drawing paints nothing.
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using System;

namespace SharpDX.Direct2D1
{
    public enum AlphaMode { Unknown = 0, Premultiplied = 1, Straight = 2, Ignore = 3 }

    [Flags] public enum BitmapOptions { None = 0, Target = 1, CannotDraw = 2, CpuRead = 4, GdiCompatible = 8 }

    public struct PixelFormat
    {
        public Format Format;
        public AlphaMode AlphaMode;

        public PixelFormat(Format format, AlphaMode alphaMode)
        {
            Format = format;
            AlphaMode = alphaMode;
        }
    }

    public struct RoundedRectangle
    {
        public RawRectangleF Rect;
        public float RadiusX;
        public float RadiusY;
    }

    public class BitmapProperties1
    {
        public PixelFormat PixelFormat;
        public float DpiX;
        public float DpiY;
        public BitmapOptions BitmapOptions;
    }

    public class Image : StandInObject { }

    public class Bitmap : Image { }

    public class Bitmap1 : Bitmap
    {
        public Bitmap1(DeviceContext context, Surface surface, BitmapProperties1 bitmapProperties)
        {
            Surface = surface;
            Properties = bitmapProperties;
        }

        public Surface Surface { get; private set; }

        public BitmapProperties1 Properties { get; private set; }
    }

    public class RenderTarget : StandInObject
    {
        public RawMatrix3x2 Transform { get; set; }
    }

    public class DeviceContext : RenderTarget
    {
        public Image Target { get; set; }
    }

    public class Brush : StandInObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(RenderTarget renderTarget, RawColor4 color)
        {
            Color = color;
        }

        public RawColor4 Color { get; set; }
    }
}
