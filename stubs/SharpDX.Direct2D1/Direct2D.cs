// Stand-in for SharpDX.Direct2D1 (the Direct2D side of the Direct3D 11 device stand-in, see
// README.md): the factory, device, targets, bitmaps and brushes keep what they were made from;
// BeginDraw/EndDraw, Draw* and Fill* paint nothing, as there is no renderer. The target's
// Transform holds what was set, so callers read back what they composed.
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

    public enum DeviceContextOptions { None = 0, EnableMultithreadedOptimizations = 1 }

    public class Factory : StandInObject { }

    public class Device : StandInObject
    {
        public Device(SharpDX.DXGI.Device device)
        {
            DxgiDevice = device;
        }

        public SharpDX.DXGI.Device DxgiDevice { get; private set; }
    }

    public struct Ellipse
    {
        public RawVector2 Point;
        public float RadiusX;
        public float RadiusY;

        public Ellipse(RawVector2 center, float radiusX, float radiusY)
        {
            Point = center;
            RadiusX = radiusX;
            RadiusY = radiusY;
        }
    }

    public class Image : StandInObject { }

    public class Bitmap : Image { }

    public class Bitmap1 : Bitmap
    {
        /// <summary>
        /// The context is not used; Direct2D makes the bitmap on the context's device from the
        /// surface.
        /// </summary>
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

        public void BeginDraw() { }

        /// <summary>
        /// Never fails, where SharpDX's EndDraw throws when Direct2D reports an error such as a
        /// lost target.
        /// </summary>
        public void EndDraw() { }

        public void DrawRectangle(RawRectangleF rect, Brush brush, float strokeWidth) { }

        public void DrawRectangle(RawRectangleF rect, Brush brush, float strokeWidth, StrokeStyle strokeStyle) { }

        public void DrawLine(RawVector2 point0, RawVector2 point1, Brush brush, float strokeWidth) { }

        public void DrawLine(RawVector2 point0, RawVector2 point1, Brush brush, float strokeWidth, StrokeStyle strokeStyle) { }

        public void DrawEllipse(Ellipse ellipse, Brush brush, float strokeWidth) { }

        public void DrawEllipse(Ellipse ellipse, Brush brush, float strokeWidth, StrokeStyle strokeStyle) { }

        public void DrawGeometry(Geometry geometry, Brush brush, float strokeWidth) { }

        public void DrawGeometry(Geometry geometry, Brush brush, float strokeWidth, StrokeStyle strokeStyle) { }

        public void DrawTextLayout(RawVector2 origin, SharpDX.DirectWrite.TextLayout textLayout, Brush defaultForegroundBrush) { }

        public void DrawText(string text, SharpDX.DirectWrite.TextFormat textFormat, RawRectangleF layoutRect, Brush defaultForegroundBrush) { }

        public void FillRectangle(RawRectangleF rect, Brush brush) { }

        public void FillEllipse(Ellipse ellipse, Brush brush) { }

        public void FillRoundedRectangle(ref RoundedRectangle roundedRect, Brush brush) { }
    }

    public class DeviceContext : RenderTarget
    {
        public DeviceContext(Device device, DeviceContextOptions options)
        {
            Device = device;
            Options = options;
        }

        public Device Device { get; private set; }

        public DeviceContextOptions Options { get; private set; }

        /// <summary>
        /// Takes any image and checks nothing; Direct2D needs a bitmap made with
        /// BitmapOptions.Target and puts the context in an error state otherwise.
        /// </summary>
        public Image Target { get; set; }
    }

    public class Brush : StandInObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(RenderTarget renderTarget, RawColor4 color)
        {
            RenderTarget = renderTarget;
            Color = color;
        }

        public RenderTarget RenderTarget { get; private set; }

        public RawColor4 Color { get; set; }
    }
}
