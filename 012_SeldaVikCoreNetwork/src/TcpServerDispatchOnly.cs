namespace SeldaVik.Core.Network
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Sockets;

	/// <summary>
	/// Dispatches the Mux stream to each client connected. Server-Side<br />
	/// Client makes the connection, server just pushes data.
	/// </summary>
	public class TcpServerDispatchOnly : IDisposable
	{
		/// <summary>
		/// Listener that captures the connections
		/// </summary>
		private TcpServerListener listener;

		/// <summary>
		/// The stream sender
		/// </summary>
		private TcpServerStreamSender streamSender;

		/// <summary>
		/// The client list
		/// </summary>
		private List<TcpClient> clientList = new List<TcpClient>();

		/// <summary>
		/// The number of streams attached to the sender
		/// </summary>
		private int streamCount;

		/// <summary>
		/// Occurs when [new client].
		/// </summary>
		public event EventHandler<int> NewClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="TcpServerDispatchOnly" /> class.
		/// </summary>
		/// <param name="port">The port.</param>
		public TcpServerDispatchOnly(int port)
		{
			// The sender must exist before the listener starts, since ClientReceived attaches each
			// accepted stream to it.
			this.streamSender = new TcpServerStreamSender();
			this.listener = new TcpServerListener(port, new Action<TcpClient>(this.ClientReceived));
			this.listener.Start();
		}

		/// <summary>
		/// Gets the connected clients.
		/// </summary>
		public IReadOnlyList<String> ConnectedClients
		{
			// RemoteEndPoint of a socket that has been closed can throw, so call RefreshConnected
			// before reading this.
			get { return this.clientList.Select(c => c.Client.RemoteEndPoint.ToString()).ToList(); }
		}

		/// <summary>
		/// Sends the data to all clients
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="length">The length.</param>
		public void Dispatch(byte[] data, int offset, int length)
		{
			this.streamSender.BroadCast(data, offset, length);
		}

		/// <summary>
		/// Refreshes the clients connected.
		/// </summary>
		public void RefreshConnected()
		{
			List<TcpClient> newList = new List<TcpClient>();
			for (int i = 0; i < this.clientList.Count; i++)
			{
				if (this.clientList[i].Connected)
				{
					newList.Add(this.clientList[i]);
				}
			}
			// Only clientList is pruned; the sender still holds every stream and broadcasts to
			// closed ones, where the write error is swallowed.
			this.clientList = newList;
		}

		/// <summary>
		/// Sends the data to all clients
		/// </summary>
		/// <param name="data">The buffer.</param>
		public void Dispatch(byte[] data)
		{
			this.Dispatch(data, 0, data.Length);
		}

		/// <summary>
		/// Sends the binary data to a specific streamIndex
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="data">The data.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="length">The length.</param>
		public void SendTo(int index, byte[] data, int offset, int length)
		{
			this.streamSender.Send(index, data, offset, length);
		}

		/// <summary>
		/// Sends the binary data to a specific clientIndex
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="data">The data.</param>
		public void SendTo(int index, byte[] data)
		{
			this.streamSender.Send(index, data, 0, data.Length);
		}

		/// <summary>
		/// Handles the client accepted
		/// </summary>
		/// <param name="client">The client.</param>
		private void ClientReceived(TcpClient client)
		{
			// Runs on the listener thread, so the list and the sender's targets can change while a
			// broadcast or send is in progress.
			this.clientList.Add(client);
			this.streamSender.AttachStreamTarget(client.GetStream());

			// The index passed to NewClient is the client's position in the sender's target list,
			// which is what SendTo expects; the sender keeps every stream, so it counts them all.
			int index = this.streamCount++;
			if (this.NewClient != null)
			{
				this.NewClient(this, index);
			}
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			// Stops accepting clients; streams that are already attached are left open.
			this.listener.Dispose();
		}
	}
}
