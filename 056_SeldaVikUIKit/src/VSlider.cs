using System;
using System.Globalization;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A vertical slider: the bottom edge is MinValue and the top MaxValue. Pressing the left
    /// button sets the value from the press height and dragging follows the mouse, raising
    /// ValueChanged each time.
    /// </summary>
    public class VSlider : UIElementBase
    {
        private float normalized;
        private bool dragging;

        public VSlider(IUIElementBase parent, string name, int x, int y, float defaultvalue)
            : base(parent, name, x, y, 20, 100)
        {
            MinValue = 0f;
            MaxValue = 1f;
            SetValue(defaultvalue);
        }

        public float MinValue { get; set; }

        public float MaxValue { get; set; }

        public float Value => MinValue + normalized * (MaxValue - MinValue);

        public event VSliderValueChanged ValueChanged;

        public void SetValue(float value)
        {
            normalized = Math.Max(0f, Math.Min(1f, (value - MinValue) / (MaxValue - MinValue)));
        }

        private void SetFromMouse(int y)
        {
            normalized = Math.Max(0f, Math.Min(1f, (float)(Y + Height - y) / Height));
            ValueChanged?.Invoke(this);
        }

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            dragging = true;
            SetFromMouse(y);
        }

        public override void OnMouseMove(int x, int y, bool left, bool right)
        {
            if (dragging && left)
                SetFromMouse(y);
        }

        public override void OnMouseUp(int x, int y, bool left, bool right)
        {
            dragging = false;
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            var rect = Bounds;
            renderer.FillRectangle(rect);
            float h = Height * normalized;
            renderer.FillRectangle(new SharpDX.RectangleF(X, Y + Height - h, Width, h), true);
            renderer.DrawRectangle(rect);
            renderer.DrawTextCentered(Value.ToString("F2", CultureInfo.InvariantCulture), rect);
        }
    }
}
