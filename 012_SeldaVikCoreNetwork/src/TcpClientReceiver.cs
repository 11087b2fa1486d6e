/*
 * Connects a TCP client to one endpoint and reads length-prefixed blocks on a background thread,
 * raising DataReceived once per block. Connect opens the stream, raises Connected, then starts the
 * thread. The thread polls the stream every 5 ms and shares the isRunning flag with Stop. It ends
 * when that flag is cleared, when the stream closes, or when a length is out of range; an
 * IOException also raises ConnectionFailed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SeldaVik.Core.Collections;

namespace SeldaVik.Core.Network
{
    public class TcpClientReceiver
    {
        private TcpClient tcpClient;
        private IPEndPoint endPoint;
        private Thread receiverThread;
        private NetworkStream receiveStream;

        private object syncRoot = new object();
        /// <summary>
        /// Holds the 4-byte length prefix first, then the block body, which overwrites it from
        /// offset 0.
        /// </summary>
        private byte[] databuffer = new byte[65536];
        private GrowableArray<byte> dispatchBuffer = new GrowableArray<byte>(65536);

        private bool isRunning;

        public event EventHandler Connected;

        public event EventHandler ConnectionFailed;

        public event EventHandler<GrowableArray<byte>> DataReceived;

        public TcpClientReceiver(IPAddress address, int port)
        {
            this.tcpClient = new TcpClient();
            this.endPoint = new IPEndPoint(address, port);
        }

        public void Connect()
        {
            // A second call while the receiver thread runs does nothing.
            if (isRunning)
                return;

            try
            {
                this.tcpClient.Connect(endPoint);
                receiveStream = this.tcpClient.GetStream();

                // Fires on the caller's thread, before the receiver thread starts.
                if (Connected != null)
                {
                    Connected(this, new EventArgs());
                }

                this.isRunning = true;
                this.receiverThread = new Thread(new ThreadStart(Receive));
                this.receiverThread.Start();
            }
            catch
            {
                // Any exception from connecting or opening the stream is turned into this event
                // instead of being thrown.
                if (ConnectionFailed != null)
                {
                    ConnectionFailed(this, new EventArgs());
                }
            }
        }

        private void Receive()
        {
            try
            {
                while (isRunning)
                {
                    // Polling with sleeps means Stop is noticed within about one sleep while no
                    // data arrives.
                    if (receiveStream.DataAvailable)
                    {
                        lock (syncRoot)
                        {
                            int len = 0;
                            // Read may return fewer bytes than asked, so this loops until the
                            // prefix is complete; 0 means the peer closed.
                            while (len < 4)
                            {
                                int got = receiveStream.Read(databuffer, len, 4 - len);
                                if (got <= 0)
                                {
                                    isRunning = false;
                                    return;
                                }
                                len += got;
                            }
                            // Decoded in machine byte order, e.g. bytes 10 00 00 00 give 16 on
                            // little-endian.
                            int blockSize = BitConverter.ToInt32(databuffer, 0);
                            if (blockSize < 0 || blockSize > databuffer.Length)
                            {
                                isRunning = false;
                                return;
                            }
                            int count = 0;
                            while (count < blockSize)
                            {
                                int read = receiveStream.Read(databuffer, count, blockSize - count);
                                // If the stream ends mid-block, the partial count bytes are still
                                // dispatched.
                                if (read <= 0)
                                    break;
                                count += read;
                            }

                            dispatchBuffer.Copy(databuffer, count);

                            if (DataReceived != null)
                            {
                                // Handlers run on the receiver thread inside the lock and get the
                                // same dispatchBuffer instance each time.
                                DataReceived(this, dispatchBuffer);
                            }
                        }
                    }

                    Thread.Sleep(5);
                }
            }
            catch (IOException)
            {
                isRunning = false;
                if (ConnectionFailed != null)
                {
                    ConnectionFailed(this, new EventArgs());
                }
            }
        }

        public void Stop()
        {
            // Only clears the flag; the thread exits at its next loop check.
            this.isRunning = false;
        }
    }
}
