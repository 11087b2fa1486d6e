/*
 * Wraps a data pin instance as a graph pin. Connection checks, connects and disconnects pass
 * straight to that instance, and only another DataPin is accepted. RawInstance holds the same
 * object, and that is what FindParentNode and Link read.
 */
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Model.Graph
{
    public class DataPin : Pin
    {
        private readonly IDataPinInstance instance;

        public DataPin(INode parent, int x, int y, IDataPinInstance instance, bool isPatchPin, PropertyMetadata metadata)
            : base(parent, x, y, isPatchPin)
        {
            this.instance = instance;
            this.RawInstance = instance;

            // Fixed at construction: true when the instance also implements ISinkCollector.
            IsMultiSink = this.instance is ISinkCollector;
            Metadata = metadata;
        }

        public bool IsMultiSink { get; private set; }

        public IDataPinInstance Instance { get { return instance; } }

        public override PinDirection Direction { get { return Instance.Direction; } }

        public override PinType PinType { get { return PinType.Data; } }

        /// <summary>
        /// Only another DataPin is accepted; the instance's CanConnect decides, with replace passed
        /// through.
        /// </summary>
        public override bool AllowConnect(IPin otherpin, bool replace)
        {
            if (otherpin is DataPin)
                return Instance.CanConnect(((DataPin)otherpin).Instance, replace);
            return false;
        }

        /// <summary>
        /// The cast assumes AllowConnect has already accepted the other pin, so it is a DataPin.
        /// </summary>
        protected override void OnConnect(IPin otherpin)
        {
            DataPin p = (DataPin)otherpin;
            Instance.Connect(p.Instance);
        }

        protected override void OnDisconnected(IPin otherpin)
        {
        }

        /// <summary>
        /// The instance is disconnected at the disconnecting step, which leaves nothing for
        /// OnDisconnected to do.
        /// </summary>
        protected override void OnDisconnecting(IPin otherpin)
        {
            DataPin p = (DataPin)otherpin;
            Instance.Disconnect(p.Instance);
        }
    }
}
