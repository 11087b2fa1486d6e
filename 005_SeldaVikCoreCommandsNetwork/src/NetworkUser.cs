/*
 * Wraps a TCP client, rejecting null, and exposes the client's network stream, which is fetched
 * once at construction.
 */
using System;
using System.Net.Sockets;
using SeldaVik.Core.Commands.Serialization;
using SeldaVik.Core.Commands.Serializers;
using SeldaVik.Core.IO;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Core.Commands.Network
{
    public class NetworkUser
    {
        private TcpClient client;
        private NetworkStream clientStream;

        public NetworkUser(TcpClient client)
        {
            if (client == null) throw new ArgumentNullException("client");

            this.client = client;
            // GetStream throws when the client is not connected, so the client must already be
            // connected here.
            this.clientStream = client.GetStream();
        }

        public NetworkStream Stream { get { return clientStream; } }
    }
}
