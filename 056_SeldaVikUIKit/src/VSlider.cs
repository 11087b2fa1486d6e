/*
 * Maps press height to a 0..1 position that SliderBase clamps and scales into Value, and draws a
 * bar rising from the bottom with the value to two decimals.
 */
using System.Globalization;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A vertical slider: the bottom edge is MinValue and the top MaxValue, set from the press
    /// height (see SliderBase).
    /// </summary>
    public class VSlider : SliderBase
    {
        public VSlider(IUIElementBase parent, string name, int x, int y, float defaultvalue)
            : base(parent, name, x, y, 20, 100, defaultvalue)
        {
        }

        public event VSliderValueChanged ValueChanged;

        protected override float NormalizedAt(int x, int y)
        {
            // With Y 10 and Height 100, a press at y 35 gives (110 - 35) / 100 = 0.75; presses
            // beyond the edges fall outside 0..1 and are clamped.
            return (float)(Y + Height - y) / Height;
        }

        protected override void OnValueChanged()
        {
            ValueChanged?.Invoke(this);
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            var rect = Bounds;
            renderer.FillRectangle(rect);
            float h = Height * NormalizedValue;
            // The bar's top is Y + Height - h, so it grows from the bottom edge.
            renderer.FillRectangle(new SharpDX.RectangleF(X, Y + Height - h, Width, h), true);
            renderer.DrawRectangle(rect);
            renderer.DrawTextCentered(Value.ToString("F2", CultureInfo.InvariantCulture), rect);
        }
    }
}
