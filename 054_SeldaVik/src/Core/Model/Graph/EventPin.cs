/*
 * A graph pin for an event pin instance that hands connect, disconnect and the connection check to
 * that instance. The Collector flag given at construction is the value Link.IsCollector reads.
 */
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Model.Graph
{
    public class EventPin : Pin
    {
        public EventPin(INode parent, int x, int y, IEventPinInstance instance, bool collector, bool isPatchPin)
            : base(parent, x, y, isPatchPin)
        {
            this.Instance = instance;
            this.RawInstance = instance;
            this.Collector = collector;
        }

        public IEventPinInstance Instance { get; protected set; }

        public bool Collector { get; private set; }

        public override PinDirection Direction { get { return Instance.Direction; } }

        public override PinType PinType { get { return PinType.Event; } }

        /// <summary>
        /// A hidden pin refuses every connection. A visible one accepts only another EventPin, and
        /// the instance decides through CanConnect.
        /// </summary>
        public override bool AllowConnect(IPin otherpin, bool replace)
        {
            if (!IsVisible)
                return false;

            if (otherpin is EventPin)
                return Instance.CanConnect(((EventPin)otherpin).Instance, replace);

            return false;
        }

        /// <summary>
        /// The cast relies on AllowConnect having admitted only an EventPin.
        /// </summary>
        protected override void OnConnect(IPin otherpin)
        {
            EventPin p = (EventPin)otherpin;
            Instance.Connect(p.Instance);
        }

        protected override void OnDisconnecting(IPin otherpin)
        {
            EventPin p = (EventPin)otherpin;
            Instance.Disconnect(p.Instance);
        }

        protected override void OnDisconnected(IPin otherpin)
        {
        }
    }
}
