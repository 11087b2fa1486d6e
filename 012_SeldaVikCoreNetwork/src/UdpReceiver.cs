namespace SeldaVik.Core.Network
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	/// <summary>
	/// A UDP receiver class that monitors a port and pushes the data each time it arrives
	/// on a background thread.
	/// </summary>
	public class UdpReceiver : IDisposable
	{
		/// <summary>
		/// Local end point (where this device will listen)
		/// </summary>
		private readonly IPEndPoint endPoint;

		/// <summary>
		/// the socket
		/// </summary>
		private Socket socket;

		/// <summary>
		/// Whether the device is running or not
		/// </summary>
		private bool isRunning = false;

		/// <summary>
		/// Stores the current buffer we are reading
		/// </summary>
		private byte[] currentBuffer;

		/// <summary>
		/// The thread which runs the reading loop
		/// </summary>
		private Thread runThread;

		/// <summary>
		/// The sleep delay that the running loop will wait
		/// Default value is 2.
		/// </summary>
		private int sleepDelay = 2;

		/// <summary>
		/// Initializes a new instance of the <see cref="UdpReceiver" /> class.
		/// </summary>
		/// <param name="port">The port.</param>
		/// <param name="bufferSize">Initial size of the buffer.</param>
		public UdpReceiver(int port, int bufferSize = 8192)
		{
			// Listens on all IPv4 interfaces. The buffer size caps each datagram; a larger one
			// makes Receive throw, and it is dropped.
			this.endPoint = new IPEndPoint(IPAddress.Any, port);
			this.currentBuffer = new byte[bufferSize];
		}

		/// <summary>
		/// Sets the sleep delay to wait every loop run.
		/// The default value is 2 ms.
		/// </summary>
		/// <value>
		/// The sleep delay.
		/// </value>
		public int SleepDelay
		{
			get { return this.sleepDelay; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("SleepDelay", "must be greater than 0");

				if (this.sleepDelay != value)
				{
					this.sleepDelay = value;
				}
			}
		}

		/// <summary>
		/// Occurs every time there is new data available.
		/// </summary>
		public event EventHandler<DataReceivedEventArgs> DataReceived;

		/// <summary>
		/// Starts this instance.
		/// </summary>
		public void Start()
		{
			if (this.isRunning) return;

			this.isRunning = true;
			// A new socket on each Start lets the receiver be restarted after Stop closed the
			// previous one.
			this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			this.socket.Bind(this.endPoint);
			this.runThread = new Thread(RunLoop);
			this.runThread.Start();
		}

		/// <summary>
		/// Stops this instance
		/// </summary>
		public void Stop()
		{
			if (this.isRunning)
			{
				this.isRunning = false;
				try
				{
					this.socket.Shutdown(SocketShutdown.Both);
					this.socket.Close();
					// After Stop, the loop can still read socket before it sees isRunning go
					// false; the exception that causes is caught in the loop.
					this.socket = null;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Disposes this instance. Same as calling Stop
		/// </summary>
		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// The data reading loop
		/// </summary>
		private void RunLoop()
		{
			while (this.isRunning)
			{
				int bytesReceived = 0;
				// Polling Available instead of blocking in Receive lets the loop see isRunning go
				// false between sleeps.
				while (this.isRunning && this.HasPendingData())
				{
					try
					{
						bytesReceived = this.socket.Receive(currentBuffer);
						// Handlers get a copy sized exactly to the datagram, so the shared read
						// buffer can be reused on the next receive.
						byte[] lessData = new byte[bytesReceived];
						Array.Copy(this.currentBuffer, 0, lessData, 0, bytesReceived);
						// Handlers run on the receive thread, and an exception they throw is
						// swallowed by the catch below.
						if (this.DataReceived != null)
						{
							// Call the event!
							this.DataReceived(this, new DataReceivedEventArgs(lessData));
						}
					}
					catch
					{
						// Silently ignore errors
					}
				}
				// The sleep caps the polling rate: with the default 2 ms, all pending datagrams are
				// read each pass.
				Thread.Sleep(this.sleepDelay);
			}
		}

		/// <summary>
		/// Whether the socket has data waiting; false if it is closed or gone.
		/// </summary>
		private bool HasPendingData()
		{
			try
			{
				Socket current = this.socket;
				return current != null && current.Available > 0;
			}
			catch
			{
				return false;
			}
		}
	}
}
