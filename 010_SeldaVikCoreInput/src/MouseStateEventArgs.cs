using System;
using System.Drawing;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// A mouse press, release or move; Position is in pixels of the control that raised it.
    /// </summary>
    public class MouseStateEventArgs : EventArgs
    {
        public MouseStateEventArgs(MouseButton button, Point position)
        {
            Button = button;
            Position = position;
        }

        public MouseButton Button { get; private set; }

        public Point Position { get; private set; }
    }
}
