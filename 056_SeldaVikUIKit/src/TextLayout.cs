/*
 * Wraps DirectWrite text formatting for the UI. Initialize builds three Arial 11 text formats and
 * reads DPI for a window handle. The draw methods then divide incoming coordinates by DPI/96
 * before handing text to a Direct2D render target. One DirectWrite factory is shared by all
 * instances through a static field. Initialize has to run before any draw, layout or measure call,
 * because the formats and scale factors are only set there.
 */
using System;

namespace SeldaVik.UIKit
{
    public class TextLayout
    {
        /// <summary>
        /// Created by the first Initialize call on any instance and reused by every later one.
        /// </summary>
        static SharpDX.DirectWrite.Factory _writeFactory;
        SharpDX.DirectWrite.TextFormat _textFormat;
        SharpDX.DirectWrite.TextFormat _textFormatLeft;
        SharpDX.DirectWrite.TextFormat _centerTextFormat;

        /// <summary>
        /// The center flag only changes the alignment of _textFormat, which Draw, GetTextLayout and
        /// non-centered MeasureText use. The left and centered formats have fixed alignments.
        /// </summary>
        public void Initialize(IntPtr handle, bool center = true)
        {
            if (_writeFactory == null)
            {
                _writeFactory = new SharpDX.DirectWrite.Factory();
            }

            _textFormat = new SharpDX.DirectWrite.TextFormat(_writeFactory,
            "Arial",
            SharpDX.DirectWrite.FontWeight.Normal,
            SharpDX.DirectWrite.FontStyle.Normal,
            SharpDX.DirectWrite.FontStretch.Normal,
            11);

            _textFormat.TextAlignment = center ? SharpDX.DirectWrite.TextAlignment.Center : SharpDX.DirectWrite.TextAlignment.Leading;
            _textFormat.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Center;
            
            _textFormatLeft = new SharpDX.DirectWrite.TextFormat(_writeFactory,
            "Arial",
            SharpDX.DirectWrite.FontWeight.Normal,
            SharpDX.DirectWrite.FontStyle.Normal,
            SharpDX.DirectWrite.FontStretch.Normal,
            11);
            _textFormatLeft.TextAlignment = SharpDX.DirectWrite.TextAlignment.Leading;
            _textFormatLeft.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Center;

            _centerTextFormat = new SharpDX.DirectWrite.TextFormat(_writeFactory,
            "Arial",
            SharpDX.DirectWrite.FontWeight.Normal,
            SharpDX.DirectWrite.FontStyle.Normal,
            SharpDX.DirectWrite.FontStretch.Normal,
            11);
            _centerTextFormat.TextAlignment = SharpDX.DirectWrite.TextAlignment.Center;
            _centerTextFormat.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Center;

            // Get screen DPI
            SharpDX.Vector2 dpi = OSManager.GetDPIFunc(handle);
            // The factors are DPI relative to 96. For example, 144 DPI gives 1.5 and 96 DPI gives
            // 1, which leaves coordinates unchanged.
            _dpiY = dpi.Y / 96;
            _dpiX = dpi.X / 96;
        }

        float _dpiY;
        float _dpiX;

        public void DrawLeft(string text, SharpDX.Direct2D1.RenderTarget rt, SharpDX.Direct2D1.Brush brush, SharpDX.RectangleF layoutRect)
        {
            // Every edge and size is divided by the scale factors. At a factor of 1.5, a rect at
            // x=300 with width 150 becomes x=200 with width 100.
            layoutRect = new SharpDX.RectangleF(layoutRect.Left / _dpiX, layoutRect.Top / _dpiY, layoutRect.Width / _dpiX, layoutRect.Height / _dpiY);
            rt.DrawText(text, _textFormatLeft, layoutRect, brush);
        }

        public void Draw(string text, SharpDX.Direct2D1.RenderTarget rt, SharpDX.Direct2D1.Brush brush, SharpDX.RectangleF layoutRect)
        {
            layoutRect = new SharpDX.RectangleF(layoutRect.Left / _dpiX, layoutRect.Top / _dpiY, layoutRect.Width / _dpiX, layoutRect.Height / _dpiY);
            rt.DrawText(text, _textFormat, layoutRect, brush);
        }

        public void DrawTextLayout(SharpDX.DirectWrite.TextLayout layout, SharpDX.Direct2D1.RenderTarget rt, SharpDX.Direct2D1.Brush brush, SharpDX.Vector2 tl)
        {
            // Only the origin is converted here. A layout from GetTextLayout already had its width
            // and height divided when it was built.
            SharpDX.Vector2 tlnew = new SharpDX.Vector2(tl.X / _dpiX, tl.Y / _dpiY);
            rt.DrawTextLayout(tlnew, layout, brush);
        }

        public void DrawCentered(string text, SharpDX.Direct2D1.RenderTarget rt, SharpDX.Direct2D1.Brush brush, SharpDX.RectangleF layoutRect)
        {
            layoutRect = new SharpDX.RectangleF(layoutRect.Left / _dpiX, layoutRect.Top / _dpiY, layoutRect.Width / _dpiX, layoutRect.Height / _dpiY);
            rt.DrawText(text, _centerTextFormat, layoutRect, brush);
        }

        public SharpDX.DirectWrite.TextLayout GetTextLayout(string text, SharpDX.RectangleF layoutRect)
        {
            // Returns a new disposable DirectWrite layout that the caller owns, sized in the same
            // divided units the draw methods use.
            SharpDX.DirectWrite.TextLayout l = new SharpDX.DirectWrite.TextLayout(_writeFactory, text, _textFormat, layoutRect.Width / _dpiX, layoutRect.Height / _dpiY);
            return l;
        }

        public SharpDX.Vector2 MeasureText(string text, bool centered)
        {
            // The 50000 by 50000 box keeps the text from wrapping, so the width reflects each
            // line's full length.
            SharpDX.DirectWrite.TextLayout layout = new SharpDX.DirectWrite.TextLayout(
                _writeFactory,
                text,
                centered ? _centerTextFormat : _textFormat,
                50000f, // Very big size
                50000f);

            // These metrics are returned as DirectWrite reports them, without the _dpiX and _dpiY
            // division that the draw methods apply.
            SharpDX.Vector2 result = new SharpDX.Vector2(layout.Metrics.WidthIncludingTrailingWhitespace, layout.Metrics.Height);

            // Only the metrics are needed, so the temporary layout is released before returning.
            layout.Dispose();

            return result;
        }
    }
}
