/*
 * Sends OSC messages over UDP: while Enabled is on, each Evaluate reads the messages gathered by
 * the Messages collector and sends them either one at a time or packed into a single OSC bundle.
 * All sends share one UdpSender, which AssignContainer opens from the IP Address and Port
 * parameters and which is rebuilt whenever either parameter changes. Failures to start or send are
 * logged as warnings instead of thrown, so one bad message or address does not stop evaluation.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.Network;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Linq;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode(Name = "OSCSender", Category = "Network", SubCategory = "Aggregator", SystemName = "flt.automaton.sendmultiOSC", AlwaysRun = true)]
    public class SendOSCAggrgate : IAutomatonNodeInstance, IDisposable
    {
        private readonly ILogger logConsole;
        /// <summary>
        /// Current UDP endpoint; CreateSender replaces it on each address or port edit and
        /// StopSender stops it.
        /// </summary>
        UdpSender sender;
        IDataCollector<OSCMessage> msg;
        INodeParameter<bool> enabled;
        INodeParameter<int> port;
        INodeParameter<string> adress;
        INodeParameter<bool> asBundle;

        public SendOSCAggrgate(ILogger logConsole)
        {
            this.logConsole = logConsole;
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            enabled = container.CreateParameter("Enabled", true);
            adress = container.CreateParameter("IP Address", "192.168.1.255")
                .SetStringType(Runtime.StringType.File);
            adress.ValueChanged += addressChanged;
            port = container.CreateParameter("Port", 61000);
            port.ValueChanged += addressChanged;
            asBundle = container.CreateParameter("Send as Bundle", false);
            this.msg = container.PinFactory.CreateSinkCollector<OSCMessage>("Messages", 0);

            // Opens the endpoint with the parameter values current at this point, since the change
            // handlers only rebuild it on later edits.
            sender = new UdpSender(adress.Value, port.Value);
            sender.Start();
        }

        private void CreateSender()
        {
            // The old sender is stopped first so that only one endpoint is active, and errors from
            // Stop are swallowed so a broken sender cannot block its replacement.
            StopSender();
            try
            {
                sender = new UdpSender(adress.Value, port.Value);
                sender.Start();
            }
            catch (Exception e)
            {
                logConsole.Log(NotificationSeverity.Warning, "Failed to start UDP server");
                logConsole.Log(NotificationSeverity.Warning, e.Message);
            }
        }

        private void StopSender()
        {
            if (sender != null)
            {
                try
                {
                    sender.Stop();
                }
                catch { }
            }
        }

        /// <summary>
        /// Both IP Address and Port raise this handler, and any edit rebuilds the sender with both
        /// current values.
        /// </summary>
        private void addressChanged(object sender, EventArgs e)
        {
            CreateSender();
        }

        public void Evaluate()
        {
            if (enabled.Value)
            {
                var v = msg.Value;

                if (v != null)
                {
                    if (sender != null)
                    {
                        if (asBundle.Value)
                        {
                            // valid records whether any non-null message was appended, so a
                            // collection of only nulls, such as [null, null], sends no empty
                            // bundle.
                            bool valid = false;
                            var bundle = new OSCBundle();

                            foreach (var m in v)
                            {
                                if (m != null)
                                {
                                    bundle.Append(m);
                                    valid = true;
                                }
                            }

                            if (valid)
                            {
                                try
                                {
                                    // The whole bundle goes out in one Send, so a failure drops
                                    // every message in it together.
                                    sender.Send(bundle.BinaryData);
                                }
                                catch (Exception e)
                                {
                                    logConsole.Log(NotificationSeverity.Warning, "Failed to send OSC Message");
                                    logConsole.Log(NotificationSeverity.Warning, e.Message);
                                }
                            }
                        }
                        else
                        {
                            // Unbundled mode sends and catches per message, so if the second of
                            // three sends fails, the third still goes out.
                            foreach (var m in v)
                            {
                                if (m != null)
                                {
                                    try
                                    {
                                        sender.Send(m.BinaryData);
                                    }
                                    catch (Exception e)
                                    {
                                        logConsole.Log(NotificationSeverity.Warning, "Failed to send OSC Message");
                                        logConsole.Log(NotificationSeverity.Warning, e.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            // Stops the socket and detaches the handlers so that parameter edits after disposal do
            // not recreate a sender.
            StopSender();
            adress.ValueChanged -= addressChanged;
            port.ValueChanged -= addressChanged;
        }
    }
}
