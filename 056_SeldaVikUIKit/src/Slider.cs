using System;
using System.Globalization;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A horizontal slider between MinValue and MaxValue. Pressing the left button sets the value
    /// from where the press is across the slider, and dragging follows the mouse; each change
    /// made by the mouse raises ValueChanged. SetValue and SetNormalizedValue raise nothing.
    /// </summary>
    public class Slider : UIElementBase
    {
        private float normalized;
        private bool dragging;

        public Slider(IUIElementBase parent, string name, int x, int y, float defaultvalue)
            : base(parent, name, x, y, 100, 20)
        {
            MinValue = 0f;
            MaxValue = 1f;
            DigitCount = 3;
            SetValue(defaultvalue);
        }

        public float MinValue { get; set; }

        public float MaxValue { get; set; }

        public int DigitCount { get; set; }

        /// <summary>
        /// The value is kept as a 0..1 position, so a new range moves the value with it.
        /// </summary>
        public float Value => MinValue + normalized * (MaxValue - MinValue);

        public float NormalizedValue => normalized;

        public event SliderValueChanged ValueChanged;

        public void SetValue(float value)
        {
            SetNormalizedValue((value - MinValue) / (MaxValue - MinValue));
        }

        public void SetNormalizedValue(float value)
        {
            normalized = Math.Max(0f, Math.Min(1f, value));
        }

        private void SetFromMouse(int x)
        {
            SetNormalizedValue((float)(x - X) / Width);
            ValueChanged?.Invoke(this);
        }

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            dragging = true;
            SetFromMouse(x);
        }

        public override void OnMouseMove(int x, int y, bool left, bool right)
        {
            if (dragging && left)
                SetFromMouse(x);
        }

        public override void OnMouseUp(int x, int y, bool left, bool right)
        {
            dragging = false;
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            var rect = Bounds;
            renderer.FillRectangle(rect);
            renderer.FillRectangle(new SharpDX.RectangleF(X, Y, Width * normalized, Height), true);
            renderer.DrawRectangle(rect);
            renderer.DrawTextCentered(Value.ToString("F" + DigitCount, CultureInfo.InvariantCulture), rect);
        }
    }
}
