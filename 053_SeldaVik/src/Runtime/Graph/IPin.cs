using System.Collections.Generic;

using SharpDX;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A connection point on a node. Direction and PinType decide which dependency walks follow it.
    /// </summary>
    public interface IPin
    {
        /// <summary>
        /// The name of the classification of the pin (i.e. 'color'), readonly.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// While ordering pins, the order defines where a pin should be.
        /// </summary>
        int Order { get; set; }
        /// <summary>
        /// Metadata attached to the pin
        /// </summary>
        PropertyMetadata Metadata { get; }
        /// <summary>
        /// Readonly current position of the pin
        /// </summary>
        Vector2 Position { get; }
        /// <summary>
        /// Direction of the signal, is it coming in, or going out.
        /// </summary>
        PinDirection Direction { get; }
        /// <summary>
        /// 'Event' or 'Data'
        /// </summary>
        PinType PinType { get; }
        /// <summary>
        /// The node this pin is attached to
        /// </summary>
        INode ParentNode { get; }
        /// <summary>
        /// List of all pins which are connected to this pin.
        /// </summary>
        IReadOnlyList<IPin> ConnectedPins { get; }
        /// <summary>
        /// Returns true if a pin is connected
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// The raw instance of the pin
        /// </summary>
        IPinInstance RawInstance { get; }

        /// <summary>
        /// Allow the user to decide if a pin should be visible or not.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Check if it's currently allowed to connect to another pin
        /// </summary>
        /// <param name="other"></param>
        /// <param name="replace"></param>
        /// <returns></returns>

        bool AllowConnect(IPin other, bool replace);
        /// <summary>
        /// Connect to another pin
        /// </summary>
        /// <param name="otherpin"></param>
        void Connect(IPin otherpin);

        /// <summary>
        /// Disconnect from another pin
        /// </summary>
        /// <param name="otherpin"></param>
        void Disconnect(IPin otherpin);

        /// <summary>
        /// Fires after the order changes
        /// </summary>
        event System.EventHandler OrderChanged;
    }
}
