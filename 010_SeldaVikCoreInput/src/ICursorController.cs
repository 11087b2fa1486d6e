/*
 * Contract for reading or moving the pointer, showing or hiding it, and reading held modifiers.
 */
using SharpDX;

namespace SeldaVik.Core.Input
{
    public interface ICursorController
    {
        Vector2 Position { get; set; }
        
        ModifierKeys ModifierKeys { get; }

        void Hide();

        void Show();
    }
}
