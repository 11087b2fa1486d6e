using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace SeldaVik.Core.Network
{
	/// <summary>
	/// Pushes binary data to all attached streams.
	/// </summary>
	public class TcpServerStreamSender
	{
		/// <summary>
		/// Locking object
		/// </summary>

		private object syncRoot = new object();

		/// <summary>
		/// Stream targets to send binary data to
		/// </summary>

		private List<NetworkStream> streamTargets = new List<NetworkStream>();

		/// <summary>
		/// Initializes a new instance of the <see cref="TcpServerStreamSender" /> class.
		/// </summary>
		public TcpServerStreamSender()
		{
		}

		/// <summary>
		/// Attaches a stream as a target for sending data.
		/// </summary>
		/// <param name="stream">The stream to attach.</param>
		public void AttachStreamTarget(NetworkStream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			lock (this.syncRoot)
			{
				this.streamTargets.Add(stream);
			}
		}

		/// <summary>
		/// Detaches a targeted stream
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void DetachStreamTarget(NetworkStream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			lock (this.syncRoot)
			{
				this.streamTargets.Remove(stream);
			}
		}

		/// <summary>
		/// Broadcasts the specified binary data to all streams.
		/// Any stream error is silently ignored.
		/// </summary>
		/// <param name="binaryData">The binary data.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="length">The length.</param>
		public void BroadCast(byte[] binaryData, int offset, int length)
		{
			// BitConverter uses the machine's byte order, normally little-endian, so a length of
			// 300 goes out as 2C 01 00 00. Clients read this 4-byte prefix and then that many
			// bytes.
			byte[] lengthBytes = BitConverter.GetBytes(length);

			// The lock stops broadcasts from interleaving their frames. Attach, detach and Send
			// take it too.
			lock (this.syncRoot)
			{
				for (int i = 0; i < this.streamTargets.Count; i++)
				{
					try
					{
						NetworkStream stream = this.streamTargets[i];
						// If a write fails between the prefix and the payload, the client gets a
						// partial frame, and later frames on that stream no longer line up.
						stream.Write(lengthBytes, 0, 4);
						stream.Write(binaryData, offset, length);
					}
					catch
					{
						// ignore
					}
				}
			}
		}

		/// <summary>
		/// Sends the specified binary data to a specific stream.
		/// </summary>
		/// <param name="streamIndex">Index of the stream.</param>
		/// <param name="binaryData">The binary data.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="length">The length.</param>
		/// <returns>True if the data was written, otherwise false.</returns>
		public bool Send(int streamIndex, byte[] binaryData, int offset, int length)
		{
			lock (this.syncRoot)
			{
				try
				{
					// An index that is out of range throws here and is reported as false, just like a
					// write error.
					NetworkStream stream = this.streamTargets[streamIndex];
					byte[] lengthBytes = BitConverter.GetBytes(length);
					stream.Write(lengthBytes, 0, 4);
					stream.Write(binaryData, offset, length);
					return true;
				}
				catch
				{
					return false;
				}
			}
		}
	}
}
