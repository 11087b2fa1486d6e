using System;
using SeldaVik.Core.Network;

namespace NorroLin.Network
{
	/// <summary>
	/// A UDP receiver on one port that hands each datagram's bytes to its handlers, on top of the
	/// UdpReceiver of SeldaVik.Core.Network.
	/// </summary>
	public class UdpUniCastReceiver
	{
		/// <summary>
		/// The receiver that listens on the port
		/// </summary>
		private readonly UdpReceiver receiver;

		/// <summary>
		/// Initializes a new instance of the <see cref="UdpUniCastReceiver"/> class.
		/// </summary>
		/// <param name="port">The port.</param>
		public UdpUniCastReceiver(int port)
		{
			this.receiver = new UdpReceiver(port);
			this.receiver.DataReceived += this.Receiver_DataReceived;
		}

		/// <summary>
		/// Occurs every time a datagram arrives, on the receiver thread.
		/// </summary>
		public event Action<byte[]> DataReceived;

		/// <summary>
		/// Starts listening.
		/// </summary>
		public void Start()
		{
			this.receiver.Start();
		}

		/// <summary>
		/// Stops listening.
		/// </summary>
		public void Stop()
		{
			this.receiver.Stop();
		}

		private void Receiver_DataReceived(object sender, DataReceivedEventArgs e)
		{
			if (this.DataReceived != null)
			{
				this.DataReceived(e.DataBuffer);
			}
		}
	}
}
