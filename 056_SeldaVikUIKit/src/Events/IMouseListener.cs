/*
 * Contract for objects that receive a mouse-down notification carrying a MouseState.
 */
namespace SeldaVik.UIKit.Events
{
    public interface IMouseListener
    {
        void MouseDown(MouseState args);
    }
}
