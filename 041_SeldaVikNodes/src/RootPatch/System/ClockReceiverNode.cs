/*
 * Root node that lets incoming UDP packets drive the timeline clock. AssignContainer creates the
 * Enabled and Message parameters, subscribes to the context's OnTimeSet, and starts a receiver
 * created with the fixed value 61000. Each packet that unpacks to an OSC message whose address
 * equals Message stores its first value as currentTime. On each OnTimeSet with Enabled on, that
 * time in seconds goes into the context and the timeline player. Dispose removes both
 * subscriptions and stops the receiver.
 */
#pragma warning disable 1591

using System;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model;
using SeldaVik.Core.Model.Timeliner;
using SeldaVik.Graph.Interface;
using SeldaVik.Scripting;

using NorroLin.Network;

namespace SeldaVik.Nodes.RootPatch.System
{
    [RootPatchNodeAttribute(Name = "ClockReceiver", Category = "System", Unique = false, AlwaysRun = true, SystemName = "flt.root.clockreceiver")]
    public class ClockReceiverNode : IRootNodeInstance
    {

        #region Parameters

        INodeParameter<bool> enabled;
        INodeParameter<string> message;

        #endregion Parameters

        IFlareContext ctx;
        /// <summary>
        /// Starts at 0, so enabling the node before any matching packet arrives sets the time to 0.
        /// </summary>
        float currentTime = 0f;
        UdpUniCastReceiver receiver;

        SeldaVik.Core.Model.Timeliner.TimelineManager tl;

        public ClockReceiverNode(TimelineManager tl)
        {
            this.tl = tl;
        }

        #region INodeInstance Members

        public void AssignContainer(IRootNodeContainer container)
        {
            enabled = container.CreateParameter<bool>("Enabled", false);
            message = container.CreateParameter<string>("Message", "/clock");

            ctx = container.Context;
            ctx.OnTimeSet += ctx_OnTimeSet;

            receiver = new UdpUniCastReceiver(61000);
            receiver.DataReceived += receiver_DataReceived;
            receiver.Start();
        }

        

        void receiver_DataReceived(byte[] data)
        {
            try
            {
                // A packet that fails to unpack, that is not an OSCMessage, or whose first value
                // cannot be cast to float throws, and the empty catch ignores it, so currentTime
                // keeps its previous value.
                OSCMessage msg = (OSCMessage)OSCPacket.Unpack(data);
                if (msg.Address == message.Value)
                {
                    currentTime = (float)msg.Values[0];
                }
            }
            catch { }
        }

        void ctx_OnTimeSet(object sender, EventArgs e)
        {
            

            if (enabled.Value)
            {
                ctx.CurrentTime = currentTime;
                // ManualTime is set while externalControl is true, then Invalidate is called, and
                // the player hands control back as soon as Enabled is off.
                tl.Player.externalControl = true;
                tl.Player.ManualTime = TimeSpan.FromSeconds(currentTime);
                tl.Player.Invalidate();
            }
            else
            {
                tl.Player.externalControl = false;
            }
        }

        public void Evaluate()
        {
            
        }

        public void Dispose()
        {
            ctx.OnTimeSet -= ctx_OnTimeSet;
            receiver.DataReceived -= receiver_DataReceived;
            receiver.Stop();

        }
        #endregion

    }
}
