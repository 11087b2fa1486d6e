/*
 * Holds a bool that each left press flips, and draws the square filled while Value is true.
 * Setting Value directly changes it without raising ValueChanged, and the release does nothing.
 */
namespace SeldaVik.UIKit
{
    /// <summary>
    /// A latching button: each left press flips Value and raises ValueChanged.
    /// </summary>
    public class ToggleButton : UIElementBase
    {
        public ToggleButton(IUIElementBase parent, string name, int x, int y, bool defaultvalue)
            : base(parent, name, x, y, 20, 20)
        {
            Value = defaultvalue;
        }

        public bool Value { get; set; }

        public event ToggleValueChanged ValueChanged;

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            // The value is flipped before the event is raised, so handlers read the new state.
            Value = !Value;
            ValueChanged?.Invoke(this);
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds, Value);
            renderer.DrawRectangle(Bounds);
            renderer.DrawTextCentered(Name, Bounds);
        }
    }
}
