namespace SeldaVik.Core.Network
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	/// <summary>
	/// Listens for TcpClients using a background thread.
	/// </summary>
	public class TcpServerListener : IDisposable
	{
		/// <summary>
		/// Whether the device is running or not
		/// </summary>
		private bool isRunning;

		/// <summary>
		/// The port to use
		/// </summary>
		private int port;

		/// <summary>
		/// The TCP Listener using this port
		/// </summary>
		private TcpListener tcpListener;

		/// <summary>
		/// The thread which runs the listen method
		/// </summary>
		private Thread listenThread;

		/// <summary>
		/// Called when a TCP Client is accepted.
		/// </summary>
		private Action<TcpClient> clientAcceptedAction;

		/// <summary>
		/// Initializes a new instance of the <see cref="TcpServerListener" /> class.
		/// </summary>
		/// <param name="port">The port to use.</param>
		/// <param name="clientAcceptedAction">The client accepted action.</param>
		/// <exception cref="System.ArgumentNullException">clientAcceptedAction</exception>
		public TcpServerListener(int port, Action<TcpClient> clientAcceptedAction)
		{
			if (clientAcceptedAction == null)
				throw new ArgumentNullException("clientAcceptedAction");

			this.port = port;
			this.isRunning = false;
			this.clientAcceptedAction = clientAcceptedAction;
		}

		/// <summary>
		/// Starts this instance
		/// </summary>
		public void Start()
		{
			if (!this.isRunning)
			{
				// IPAddress.Any binds on every local interface; the socket only begins listening
				// in ListenForClients.
				this.tcpListener = new TcpListener(IPAddress.Any, this.port);
				this.isRunning = true;
			}

			// Each call starts a new accept thread, so calling Start twice runs two loops on one
			// listener.
			this.listenThread = new Thread(this.ListenForClients);
			this.listenThread.Start();
		}

		/// <summary>
		/// Listens for clients and calls a Client accepted action
		/// when a client has been accepted.
		/// </summary>
		private void ListenForClients()
		{
			this.tcpListener.Start();
			// AcceptTcpClient blocks, so clearing isRunning alone does not end the loop; Dispose
			// aborts the thread and stops the listener.
			while (this.isRunning)
			{
				TcpClient client = this.tcpListener.AcceptTcpClient();
				// The callback runs on the accept thread, and no further client is accepted until
				// it returns.
				this.clientAcceptedAction(client);
			}
		}

		/// <summary>
		/// Calls the StopListener.
		/// </summary>
		public void Dispose()
		{
			if (this.isRunning)
			{
				try
				{
					// Abort can throw on a thread that has already ended; the error is ignored so
					// the listener below still stops.
					this.listenThread.Abort();
				}
				catch
				{
				}
			}

			this.isRunning = false;
			this.tcpListener.Stop();
		}
	}
}
