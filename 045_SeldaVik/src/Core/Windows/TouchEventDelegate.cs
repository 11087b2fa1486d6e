/*
 * Signature of the touch down, move and up events, given the finger.
 */
namespace SeldaVik.Core.Windows
{
    public delegate void TouchEventDelegate(Touch touch);
}
