/*
 * Listens for OSC packets over UDP and publishes the first argument of matching messages as an
 * integer on the "Asset Index" output. The first instance's constructor creates and starts the
 * shared receiver, and every instance hooks its handler there and unhooks it in Dispose. The
 * handler stores the decoded value in a field, and Evaluate copies that field onto the pin.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using NorroLin.Network;

namespace SeldaVik.Nodes.Automaton.Network
{
    [AutomatonNode(Name = "IntOSC", Category = "Network", SubCategory = "OSC", SystemName = "flt.root.assetindex")]
    public class AssetIndexReceiverNode : IAutomatonNodeInstance
    {

        private INodeParameter<bool> enabled;
        private INodeParameter<string> message;
        private IFlareContext ctx;
        /// <summary>
        /// The receiver is static, so all instances share one listener on port 61002. Each
        /// instance's handler is subscribed, and it reads that instance's message parameter.
        /// </summary>
        private static UdpUniCastReceiver receiver = null;
        private GenericDataSourcePin<int> timecode;
        private int currentTime = 0;
        public AssetIndexReceiverNode()
        {
            // Only the first instance constructs and starts the receiver. Dispose unsubscribes but
            // never stops it.
            if (receiver == null)
            {
                receiver = new UdpUniCastReceiver(61002);
                receiver.Start();
            }
            receiver.DataReceived += receiver_DataReceived;
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            enabled = container.CreateParameter<bool>("Enabled", false);
            message = container.CreateParameter<string>("Message", "/asset");
            ctx = container.Context;

            timecode = container.CreateSource<int>("Asset Index");
        }

        /// <summary>
        /// This handler is attached in the constructor and can run before AssignContainer. At that
        /// point message is null, and the resulting exception is swallowed by the catch.
        /// </summary>
        private void receiver_DataReceived(byte[] data)
        {
            try
            {
                OSCMessage msg = (OSCMessage)OSCPacket.Unpack(data);
                if (msg.Address == message.Value)
                {
                    // A packet that is not an OSCMessage, has no arguments, or whose first
                    // argument is not a boxed int throws here. It is ignored, and the last stored
                    // value is kept.
                    currentTime = (int)msg.Values[0];
                }
            }
            catch { }
        }

        public void Evaluate()
        {
            // The output publishes the latest matching value, and 0 until one arrives.
            timecode.Value = currentTime;
        }


        public void Dispose()
        {
            receiver.DataReceived -= receiver_DataReceived;
        }
    }
}
