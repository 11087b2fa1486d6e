using SharpDX;

namespace SeldaVik.Core.Input
{
    public sealed class NullCursorController : ICursorController
    {
        public Vector2 Position
        {
            // Always reports the origin, whatever was assigned before.
            get => Vector2.Zero;
            // The assigned value is discarded, so a later read still returns zero.
            set { }
        }

        /// <summary>
        /// No modifier is ever reported as held.
        /// </summary>
        public ModifierKeys ModifierKeys => ModifierKeys.None;

        public void Hide()
        {
        }

        public void Show()
        {
        }
    }
}
