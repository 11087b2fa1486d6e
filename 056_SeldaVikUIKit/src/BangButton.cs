namespace SeldaVik.UIKit
{
    /// <summary>
    /// A trigger: a left press raises ValueChanged once; Value is true only while the button is
    /// held.
    /// </summary>
    public class BangButton : UIElementBase
    {
        public BangButton(IUIElementBase parent, string name, int x, int y)
            : base(parent, name, x, y, 20, 20)
        {
        }

        public bool Value { get; private set; }

        public event BangValueChanged ValueChanged;

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            Value = true;
            ValueChanged?.Invoke(this);
        }

        public override void OnMouseUp(int x, int y, bool left, bool right)
        {
            Value = false;
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds, Value);
            renderer.DrawRectangle(Bounds);
            renderer.DrawTextCentered(Name, Bounds);
        }
    }
}
