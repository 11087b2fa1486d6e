/*
 * Receives OSC packets over UDP and exposes the first argument of messages addressed to the
 * Message parameter as a float on the "Timecode" output. The first constructed instance starts one
 * shared receiver, and each instance adds its own handler and removes it in Dispose. The handler
 * writes into currentTime, and Evaluate copies that value to the pin.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using NorroLin.Network;

namespace SeldaVik.Nodes.Automaton.Network
{
    [AutomatonNode(Name = "FloatOSC", Category = "Network", SubCategory = "OSC", SystemName = "flt.root.netcode")]
    public class FloatOSCNode : IAutomatonNodeInstance
    {

        private INodeParameter<bool> enabled;
        private INodeParameter<string> message;
        private IFlareContext ctx;
        /// <summary>
        /// A static receiver shared by all instances listens on port 61001. Every
        /// instance subscribes its own handler, so each applies its own address filter.
        /// </summary>
        private static UdpUniCastReceiver receiver = null;
        private GenericDataSourcePin<float> timecode;
        private float currentTime = 0f;
        public FloatOSCNode()
        {
            // The static null check means only one receiver is ever created and started. Later
            // instances just subscribe to it.
            if (receiver == null)
            {
                receiver = new UdpUniCastReceiver(61001);
                receiver.Start();
            }
            receiver.DataReceived += receiver_DataReceived;
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            enabled = container.CreateParameter<bool>("Enabled", false);
            message = container.CreateParameter<string>("Message", "/timecode");
            ctx = container.Context;

            timecode = container.CreateSource<float>("Timecode");
        }

        /// <summary>
        /// Packets can arrive before AssignContainer has created the message parameter. The
        /// resulting NullReferenceException falls into the empty catch.
        /// </summary>
        private void receiver_DataReceived(byte[] data)
        {
            try
            { 
                OSCMessage msg = (OSCMessage)OSCPacket.Unpack(data);
                if (msg.Address == message.Value)
                {
                    // Unboxing requires a float. An int or double argument, a missing argument, or
                    // a non-message packet throws, is caught, and leaves currentTime unchanged.
                    currentTime = (float)msg.Values[0];
                }
            }catch { }
        }

        public void Evaluate()
        {
            // Until a matching message arrives, the pin reads 0.
            timecode.Value = currentTime;
        }


  


        public void Dispose()
        {
            receiver.DataReceived -= receiver_DataReceived;
        }
    }
}
