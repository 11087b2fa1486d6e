/*
 * Keeps four channel values in 0..1 and maps mouse input to them. OnMouseDown picks a bar from the
 * press's height and sets it, OnMouseMove keeps setting that bar while the left button is held,
 * and OnMouseUp ends the drag. dragChannel is the state these handlers share. SetValue clamps each
 * channel without raising ValueChanged.
 */
using System;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Four stacked bars for red, green, blue and alpha (0..1). A left press in a bar sets that
    /// channel from the press position and dragging keeps setting it, raising ValueChanged each
    /// time.
    /// </summary>
    public class RGBASlider : UIElementBase
    {
        private const int BarHeight = 12;

        private readonly float[] channels = new float[4];
        /// <summary>
        /// -1 while no bar is being dragged; OnMouseMove checks it, so moves before any press
        /// change nothing.
        /// </summary>
        private int dragChannel = -1;

        public RGBASlider(IUIElementBase parent, string name, int x, int y, Color4 defaultvalue)
            : base(parent, name, x, y, 100, BarHeight * 4)
        {
            SetValue(defaultvalue);
        }

        public Color4 Value => new Color4(channels[0], channels[1], channels[2], channels[3]);

        public event RGBASliderValueChanged ValueChanged;

        public void SetValue(Color4 value)
        {
            channels[0] = MathUtil.Clamp(value.Red, 0f, 1f);
            channels[1] = MathUtil.Clamp(value.Green, 0f, 1f);
            channels[2] = MathUtil.Clamp(value.Blue, 0f, 1f);
            channels[3] = MathUtil.Clamp(value.Alpha, 0f, 1f);
        }

        private void SetFromMouse(int x)
        {
            // The horizontal offset over Width, clamped. With X 10, Width 100 and x 35 the channel
            // becomes 0.25; x left of X gives 0, and x past the right edge gives 1.
            channels[dragChannel] = MathUtil.Clamp((float)(x - X) / Width, 0f, 1f);
            ValueChanged?.Invoke(this);
        }

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            // Integer division picks the bar: a y - Y of 0..11 is red, 12..23 green and 40 gives
            // 3, alpha. Math.Min keeps any larger offset on alpha.
            dragChannel = Math.Min(3, (y - Y) / BarHeight);
            SetFromMouse(x);
        }

        public override void OnMouseMove(int x, int y, bool left, bool right)
        {
            if (dragChannel >= 0 && left)
                SetFromMouse(x);
        }

        public override void OnMouseUp(int x, int y, bool left, bool right)
        {
            dragChannel = -1;
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            var colors = new[] { new Color4(1, 0, 0, 1), new Color4(0, 1, 0, 1), new Color4(0, 0, 1, 1), new Color4(1, 1, 1, 1) };
            for (int i = 0; i < channels.Length; i++)
            {
                var bar = new RectangleF(X, Y + i * BarHeight, Width, BarHeight);
                renderer.FillRectangle(bar);
                renderer.FillRectangle(new RectangleF(X, bar.Y, Width * channels[i], BarHeight), colors[i]);
                renderer.DrawRectangle(bar);
            }
            // A square at the right edge, spanning all four bars, filled with the combined color
            // and drawn over the bars.
            renderer.FillRectangle(new RectangleF(X + Width - BarHeight, Y, BarHeight, Height), Value);
        }
    }
}
