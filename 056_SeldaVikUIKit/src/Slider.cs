/*
 * Adds the horizontal mapping and the drawing to SliderBase. The position is the press's offset
 * from X over Width, a bar filled in proportion to NormalizedValue shows it, and the value is
 * printed with DigitCount decimals.
 */
using System.Globalization;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A horizontal slider between MinValue and MaxValue, set from where the press is across it
    /// (see SliderBase).
    /// </summary>
    public class Slider : SliderBase
    {
        public Slider(IUIElementBase parent, string name, int x, int y, float defaultvalue)
            : base(parent, name, x, y, 100, 20, defaultvalue)
        {
            DigitCount = 3;
        }

        public int DigitCount { get; set; }

        public event SliderValueChanged ValueChanged;

        protected override float NormalizedAt(int x, int y)
        {
            // Not clamped here; SliderBase clamps it to 0..1, so a press left of X gives MinValue.
            return (float)(x - X) / Width;
        }

        protected override void OnValueChanged()
        {
            ValueChanged?.Invoke(this);
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            var rect = Bounds;
            renderer.FillRectangle(rect);
            renderer.FillRectangle(new SharpDX.RectangleF(X, Y, Width * NormalizedValue, Height), true);
            renderer.DrawRectangle(rect);
            // With DigitCount 3 and the invariant culture, 0.5 shows as "0.500" whatever the
            // system's decimal separator is.
            renderer.DrawTextCentered(Value.ToString("F" + DigitCount, CultureInfo.InvariantCulture), rect);
        }
    }
}
