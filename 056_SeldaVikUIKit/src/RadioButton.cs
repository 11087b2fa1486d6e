/*
 * Lays the options out as rows ItemHeight pixels tall, each a square box that is filled when
 * selected, with the item's text to its right. A press picks the row from its height, and only a
 * move to a different row raises ValueChanged. SelectedIndex starts at 0 and can be set directly
 * without raising the event.
 */
namespace SeldaVik.UIKit
{
    /// <summary>
    /// A column of options, one of which is selected; a left press on an option selects it and
    /// raises ValueChanged when the selection moves.
    /// </summary>
    public class RadioButton : UIElementBase
    {
        private const int ItemHeight = 16;

        private readonly string[] items;

        public RadioButton(IUIElementBase parent, string name, int x, int y, string[] items)
            : base(parent, name, x, y, 100, ItemHeight * items.Length)
        {
            this.items = items;
        }

        public int SelectedIndex { get; set; }

        public string SelectedItem => items[SelectedIndex];

        public event RadioValueChanged ValueChanged;

        public override void OnMouseDown(int x, int y, bool left, bool right)
        {
            if (!left)
                return;
            // The row comes from the offset below the top: with Y 50 and a press at y 85, 35 / 16
            // gives index 2.
            int index = (y - Y) / ItemHeight;
            if (index == SelectedIndex)
                return;
            SelectedIndex = index;
            ValueChanged?.Invoke(this);
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            for (int i = 0; i < items.Length; i++)
            {
                var box = new SharpDX.RectangleF(X, Y + i * ItemHeight, ItemHeight, ItemHeight);
                renderer.FillRectangle(box, i == SelectedIndex);
                renderer.DrawRectangle(box);
                // The text begins 4 pixels past the box and takes the rest of the width.
                renderer.DrawText(items[i], new SharpDX.RectangleF(X + ItemHeight + 4, box.Y, Width - ItemHeight - 4, ItemHeight));
            }
        }
    }
}
