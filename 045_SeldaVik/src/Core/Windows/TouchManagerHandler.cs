namespace SeldaVik.Core.Windows
{
    /// <summary>
    /// The touch state a window hands to the nodes on its state pin: a finger put down, moved or
    /// lifted.
    /// </summary>
    public class TouchManagerHandler
    {
        public event TouchEventDelegate TouchDown;

        public event TouchEventDelegate TouchMove;

        public event TouchEventDelegate TouchUp;
    }
}
