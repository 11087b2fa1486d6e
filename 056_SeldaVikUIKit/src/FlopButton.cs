namespace SeldaVik.UIKit
{
    /// <summary>
    /// A momentary button: Value is true from the left press to the release, and ValueChanged is
    /// raised at both.
    /// </summary>
    public class FlopButton : UIElementBase
    {
        public FlopButton(IUIElementBase parent, string name, int x, int y)
            : base(parent, name, x, y, 20, 20)
        {
        }

        public bool Value { get; private set; }

        public event FlopValueChanged ValueChanged;

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            Value = true;
            ValueChanged?.Invoke(this);
        }

        public override void OnMouseUp(int x, int y, bool left, bool right)
        {
            if (!Value)
                return;
            Value = false;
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
