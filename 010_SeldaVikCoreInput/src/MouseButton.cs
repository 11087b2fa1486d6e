/*
 * The one button reported per mouse event; None when none applies.
 */
namespace SeldaVik.Core.Input
{
    public enum MouseButton
    {
        None,
        Left,
        Right,
        Middle
    }
}
