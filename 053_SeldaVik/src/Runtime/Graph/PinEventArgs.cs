/*
 * Event arguments and a handler delegate carrying one IPin through GenericEventArgs.
 */
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    public delegate void PinEventHandler(object sender, PinEventArgs e);

    public class PinEventArgs : GenericEventArgs<IPin>
    {
        public PinEventArgs(IPin pin) : base(pin) { }
    }
}
