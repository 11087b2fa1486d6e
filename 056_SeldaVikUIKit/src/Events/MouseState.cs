namespace SeldaVik.UIKit.Events
{
    /// <summary>
    /// A mouse press at X, Y with the buttons that were down.
    /// </summary>
    public class MouseState
    {
        public MouseState(int x, int y, bool left, bool right)
        {
            X = x;
            Y = y;
            Left = left;
            Right = right;
        }

        public int X { get; private set; }

        public int Y { get; private set; }

        public bool Left { get; private set; }

        public bool Right { get; private set; }
    }
}
