using System;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Delta is the Windows Forms wheel delta: 120 per notch, positive away from the user.
    /// </summary>
    public class MouseWheelStateEventArgs : EventArgs
    {
        public MouseWheelStateEventArgs(int delta)
        {
            Delta = delta;
        }

        public int Delta { get; private set; }
    }
}
