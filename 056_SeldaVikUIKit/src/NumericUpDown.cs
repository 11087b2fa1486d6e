using System;
using System.Globalization;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A number changed by Step: a left press on the left half lowers it, on the right half
    /// raises it, as does the wheel; it stays within MinValue and MaxValue. Each change raises
    /// ValueChanged.
    /// </summary>
    public class NumericUpDown : UIElementBase
    {
        public NumericUpDown(IUIElementBase parent, string name, int x, int y, float defaultvalue)
            : base(parent, name, x, y, 80, 20)
        {
            MinValue = float.MinValue;
            MaxValue = float.MaxValue;
            Step = 1f;
            Value = defaultvalue;
        }

        public float Value { get; set; }

        public float MinValue { get; set; }

        public float MaxValue { get; set; }

        public float Step { get; set; }

        public event NumericUpDownValueChangedDelegate ValueChanged;

        private void Change(int direction)
        {
            Value = Math.Max(MinValue, Math.Min(MaxValue, Value + direction * Step));
            ValueChanged?.Invoke(this);
        }

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (left)
                Change(x < X + Width / 2 ? -1 : 1);
        }

        public override void OnMouseWheel(int delta)
        {
            Change(delta > 0 ? 1 : -1);
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds);
            renderer.DrawRectangle(Bounds);
            renderer.DrawTextCentered(Value.ToString(CultureInfo.InvariantCulture), Bounds);
        }
    }
}
