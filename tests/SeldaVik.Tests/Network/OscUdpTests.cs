/*
 * Sends two OSC messages of different sizes over UDP loopback and checks that each arrives as its
 * own datagram that unpacks to the address and values sent.
 */
using System;
using System.Collections.Concurrent;
using NorroLin.Network;
using Xunit;

namespace SeldaVik.Tests.Network
{
    public class OscUdpTests
    {
        [Fact]
        public void OscMessagesTravelFromTheSenderToTheReceiverOnLoopback()
        {
            // 61001: the port FloatOSC listens on.
            var received = new BlockingCollection<byte[]>();
            var receiver = new UdpUniCastReceiver(61001);
            receiver.DataReceived += data => received.Add(data);
            var sender = new UdpUniCastSender("127.0.0.1", 61001);
            // The receiver is started before the sender so that it is listening before the first
            // send.
            receiver.Start();
            sender.Start();
            try
            {
                var timecode = new OSCMessage("/timecode");
                timecode.Append(1.5f);
                // The longer address makes the second packet a different size from the first.
                var longer = new OSCMessage("/a/much/longer/address");
                longer.Append("text");
                longer.Append(7);
                sender.Send(timecode.BinaryData);
                sender.Send(longer.BinaryData);

                // Each datagram comes alone, sized to its own bytes.
                Assert.True(received.TryTake(out byte[] first, 5000));
                Assert.True(received.TryTake(out byte[] second, 5000));
                var a = (OSCMessage)OSCPacket.Unpack(first);
                var b = (OSCMessage)OSCPacket.Unpack(second);
                Assert.Equal("/timecode", a.Address);
                Assert.Equal(1.5f, (float)a.Values[0]);
                // Comparing the raw bytes, not just the unpacked values, shows the received buffer
                // is exactly the message's length.
                Assert.Equal(longer.BinaryData, second);
                Assert.Equal(7, (int)b.Values[1]);
            }
            finally
            {
                // Stopping both in finally frees the port even when an assertion throws.
                sender.Stop();
                receiver.Stop();
            }
        }
    }
}
