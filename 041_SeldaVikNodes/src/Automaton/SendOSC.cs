/*
 * Sends the OSC message arriving on its input as a UDP datagram to the host and port held in the
 * ip and Port parameters. AssignContainer creates and starts the sender. A change to either
 * parameter replaces the sender through one shared handler, and Dispose unhooks that handler and
 * stops the current sender. Each evaluation that has the node enabled, the pin connected and a
 * non-null message sends exactly one packet.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using NorroLin.Network;
using System;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode(Name = "SendOSC", Category = "Network", SystemName = "flt.automaton.sendOSC", AlwaysRun =true)]
    public class SendOSC : IAutomatonNodeInstance
    {
        private UdpUniCastSender sender;
        private GenericDataSinkPin<OSCMessage> msg;

        private INodeParameter<bool> enabled;
        private INodeParameter<int> port;
        private INodeParameter<string> adress;



        public void AssignContainer(IAutomatonNodeContainer container)
        {

            enabled = container.CreateParameter<bool>("Enabled", true);
            msg = container.CreateSink<OSCMessage>("fft out");
            adress = container.CreateParameter<string>("ip", "192.168.1.255");
            // The same handler serves both the ip and Port parameters, since either one requires a
            // sender built from both current values.
            adress.ValueChanged += port_ValueChanged;
            port = container.CreateParameter<int>("Port", 61000);            
            port.ValueChanged += port_ValueChanged;

            // The first sender uses the parameter defaults, or any values already restored by the
            // container.
            sender = new UdpUniCastSender(adress.Value, port.Value);
            sender.Start();

        }

        private void port_ValueChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                try
                {
                    // The old sender is stopped before it is replaced. Exceptions from Stop are
                    // ignored so that the new sender is still created.
                    this.sender.Stop();
                }
                catch { }
            }

            this.sender = new UdpUniCastSender(adress.Value, port.Value);
            this.sender.Start();
        }

        public void Evaluate()
        {
            if (enabled.Value == true && msg.IsConnected == true)
            {
                

                if (msg.Value != null)
                {
                    // Only the message's BinaryData is transmitted. No separate serialization is
                    // done here.
                    this.sender.Send(msg.Value.BinaryData);
                }
                
            }
        }


        public void Dispose()
        {
            adress.ValueChanged -= port_ValueChanged;
            port.ValueChanged -= port_ValueChanged;
            if (this.sender != null)
            {
                try
                {
                    this.sender.Stop();
                }
                catch { }
                // Clearing the field makes a second Dispose skip the Stop call.
                this.sender = null;
            }
        }
    }




}
