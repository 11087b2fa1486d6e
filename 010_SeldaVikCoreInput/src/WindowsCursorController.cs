/*
 * Drives the real Windows Forms cursor, converting position between SharpDX float vectors and
 * integer screen points and translating held modifiers through KeyConverter.
 */
using System.Windows.Forms;
using SharpDX;
using Cursor = System.Windows.Forms.Cursor;

namespace SeldaVik.Core.Input
{
    public sealed class WindowsCursorController : ICursorController
    {
        public Vector2 Position
        {
            get
            {
                var pos = Cursor.Position;
                return new Vector2(pos.X, pos.Y);
            }
            set
            {
                // The casts truncate toward zero, so (10.7, -3.2) becomes (10, -3).
                Cursor.Position = new System.Drawing.Point((int)value.X, (int)value.Y);
            }
        }

        public ModifierKeys ModifierKeys => KeyConverter.GetModifierKeys(System.Windows.Forms.Control.ModifierKeys);

        public void Hide()
        {
            // Windows keeps a display counter, so each Hide needs a matching Show.
            Cursor.Hide();
        }

        public void Show()
        {
            Cursor.Show();
        }
    }
}
