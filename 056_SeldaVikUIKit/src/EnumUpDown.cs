namespace SeldaVik.UIKit
{
    /// <summary>
    /// Steps through a list of names: a left press on the left half goes to the previous one, on
    /// the right half to the next, and the wheel does the same; the ends wrap around. Each step
    /// raises ValueChanged.
    /// </summary>
    public class EnumUpDown : UIElementBase
    {
        private readonly string[] names;

        public EnumUpDown(IUIElementBase parent, string name, int x, int y, string[] names)
            : base(parent, name, x, y, 100, 20)
        {
            this.names = names;
        }

        public int SelectedIndex { get; set; }

        public string SelectedName => names[SelectedIndex];

        public event EnumUpDownValueChangedDelegate ValueChanged;

        private void Step(int direction)
        {
            SelectedIndex = (SelectedIndex + direction + names.Length) % names.Length;
            ValueChanged?.Invoke(this);
        }

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (left)
                Step(x < X + Width / 2 ? -1 : 1);
        }

        public override void OnMouseWheel(int delta)
        {
            Step(delta > 0 ? 1 : -1);
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds);
            renderer.DrawRectangle(Bounds);
            renderer.DrawTextCentered("< " + SelectedName + " >", Bounds);
        }
    }
}
