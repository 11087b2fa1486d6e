using System;
using System.Net;
using System.Net.Sockets;

namespace SeldaVik.Core.Network
{
	/// <summary>
	/// A simple UDP sender class.
	/// </summary>
	public class UdpSender
	{
		/// <summary>
		/// The UDP client.
		/// </summary>
		private UdpClient client;

		/// <summary>
		/// The destination
		/// </summary>
		private readonly IPAddress destination;

		/// <summary>
		/// The endpoint indicating where to send the UDP packets
		/// </summary>
		private readonly IPEndPoint endpoint;

		/// <summary>
		/// Initializes a new instance of the <see cref="UdpSender"/> class.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <param name="port">The port.</param>
		public UdpSender(String destination, int port)
		{
			// Parse accepts only an IP address, not a host name, and throws on an invalid string.
			this.destination = IPAddress.Parse(destination);
			this.endpoint = new IPEndPoint(this.destination, port);
		}

		/// <summary>
		/// Starts this instance.
		/// </summary>
		public void Start()
		{
			this.client = new UdpClient();
			// Connect fixes the remote endpoint, so Send can use the overload that takes no
			// address.
			this.client.Connect(this.endpoint);
		}

		/// <summary>
		/// Sends the specified data ignoring any errors.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <exception cref="System.InvalidOperationException">Udp Client is not started</exception>
		public void Send(byte[] data)
		{
			// Only a missing Start is reported; errors on the send itself are ignored below.
			if (this.client == null)
				throw new InvalidOperationException("Udp Client is not started");

			try
			{
				int bytesSent = this.client.Send(data, data.Length);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Stops this instance.
		/// </summary>
		public void Stop()
		{
			// Calling Stop without a prior Start throws, because client is still null.
			this.client.Close();
			this.client = null;
		}
	}
}
