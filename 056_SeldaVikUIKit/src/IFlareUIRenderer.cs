/*
 * Drawing surface that elements receive in IUIElementBase.Draw. It offers filled and outlined
 * rectangles and rounded rectangles, each in a selected, focus, explicit Color4 or named
 * eCustomBrush variant. It also draws, aligns and measures text, draws lines, and keeps bitmaps
 * registered under Guid keys. Move and Restore form a separate pair of calls that sit alongside
 * the drawing calls.
 */
using System;

namespace SeldaVik.UIKit
{
    public interface IFlareUIRenderer
    {
        void Move(int x, int y);
        void Restore();

        void FillRoundedRectangle(SharpDX.Direct2D1.RoundedRectangle rect, bool selected);

        void FillRoundedRectangle(SharpDX.Direct2D1.RoundedRectangle rect);

        void DrawRoundedRectangle(SharpDX.Direct2D1.RoundedRectangle rect);

        void FillRoundedRectangleFocus(SharpDX.Direct2D1.RoundedRectangle rect);

        void FillRoundedRectangle(SharpDX.Direct2D1.RoundedRectangle rect, SharpDX.Color4 color);

        void DrawRoundedRectangle(SharpDX.Direct2D1.RoundedRectangle rect, SharpDX.Color4 color);

        void FillRectangle(SharpDX.RectangleF rect, bool selected);

        void FillRectangle(SharpDX.RectangleF rect);

        void DrawRectangle(SharpDX.RectangleF rect);

        void FillRectangleFocus(SharpDX.RectangleF rect);

        void FillRectangle(SharpDX.RectangleF rect, SharpDX.Color4 color);

        void DrawRectangle(SharpDX.RectangleF rect, SharpDX.Color4 color);

        /// <summary>
        /// A call of FillRectangle(rect) with one argument matches both this overload and the
        /// single-parameter one above. C# prefers the candidate that needs no omitted optional
        /// arguments, so such a call binds to the single-parameter FillRectangle.
        /// </summary>
        void FillRectangle(SharpDX.RectangleF rect, eCustomBrush brush = eCustomBrush.Black);
        void DrawText(string text, SharpDX.RectangleF rect, eCustomBrush brush = eCustomBrush.Black);
        void DrawTextCentered(string text, SharpDX.RectangleF rect, eCustomBrush brush = eCustomBrush.Black);

        void DrawText(string text, SharpDX.RectangleF rect, SharpDX.Color4 color);
        void DrawTextLeft(string text, SharpDX.RectangleF rect, SharpDX.Color4 color);
        void DrawTextCentered(string text, SharpDX.RectangleF rect, SharpDX.Color4 color);
        /// <summary>
        /// The centered flag picks which text format does the measuring. The result holds width in
        /// X and height in Y.
        /// </summary>
        SharpDX.Vector2 MeasureText(string text, bool centered);

        /// <summary>
        /// Without arguments the line uses the NodeBackGround brush at a stroke width of 1.
        /// </summary>
        void DrawLine(float x1, float y1, float x2, float y2, eCustomBrush brush = eCustomBrush.NodeBackGround, float strokewidth = 1);

        /// <summary>
        /// Bitmaps live under the Guid they were registered with. DrawBitmap, HasBitmap and
        /// ReleaseBitmap all look them up by that same key.
        /// </summary>
        void RegisterBitmap(Guid key, SharpDX.Direct2D1.Bitmap bmp);
        void ReleaseBitmap(Guid key);
        void DrawBitmap(SharpDX.RectangleF rect, Guid key);
        bool HasBitmap(Guid key);
    }
}
