/*
 * Turns key presses into text. KeyDown handles Back and Return itself; otherwise GetChar maps the
 * key to a character, and Accepts checks that character against Mask before it is appended. Text
 * changes only at its end, since no caret exists. ValueChanged is raised on Return only, not on
 * each edit.
 */
using SeldaVik.Core.Input;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A one-line text box: typed keys that the Mask lets through are added to Text, Back takes
    /// the last character off, and Return raises ValueChanged.
    /// </summary>
    public class TextField : UIElementBase
    {
        public TextField(IUIElementBase parent, string name, int x, int y, string text)
            : base(parent, name, x, y, 150, 20)
        {
            Text = text;
        }

        public string Text { get; set; }

        public eTextMask Mask { get; set; }

        public event TextBoxValueChanged ValueChanged;

        private static char? GetChar(KeyState args)
        {
            InputKey key = args.Key;
            if (key >= InputKey.A && key <= InputKey.Z)
            {
                // Letters rely on InputKey.A..Z being consecutive: the offset from A picks the
                // letter, so InputKey.C gives 'c', or 'C' with Shift held.
                char c = (char)('a' + (key - InputKey.A));
                return (args.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift ? char.ToUpperInvariant(c) : c;
            }
            // Top-row and keypad digits map the same way. Shift is not consulted here, so Shift+D1
            // still gives '1'.
            if (key >= InputKey.D0 && key <= InputKey.D9)
                return (char)('0' + (key - InputKey.D0));
            if (key >= InputKey.NumPad0 && key <= InputKey.NumPad9)
                return (char)('0' + (key - InputKey.NumPad0));
            switch (key)
            {
                case InputKey.Space: return ' ';
                case InputKey.Decimal: return '.';
                case InputKey.Subtract: return '-';
            }
            // Keys with no mapped character, such as arrows, make KeyDown do nothing.
            return null;
        }

        private bool Accepts(char c)
        {
            switch (Mask)
            {
                // Each character is checked on its own, not as part of the text it would form.
                case eTextMask.Integer: return char.IsDigit(c) || c == '-';
                case eTextMask.Decimal: return char.IsDigit(c) || c == '-' || c == '.';
                default: return true;
            }
        }

        public override void KeyDown(KeyState args)
        {
            // Back is handled before GetChar, so it never reaches the mask; on an empty Text it
            // does nothing.
            if (args.Key == InputKey.Back)
            {
                if (Text.Length > 0)
                    Text = Text.Substring(0, Text.Length - 1);
                return;
            }
            if (args.Key == InputKey.Return)
            {
                ValueChanged?.Invoke(this);
                return;
            }
            char? c = GetChar(args);
            if (c.HasValue && Accepts(c.Value))
                Text += c.Value;
        }

        public override void Draw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds);
            renderer.DrawRectangle(Bounds);
            renderer.DrawText(Text, Bounds);
        }
    }
}
