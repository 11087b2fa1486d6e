// Stand-in for NAudio.WinMM's MidiIn, a MIDI input device reached through winmm.dll, which no
// machine here has (see README.md). The stand-in machine has NumberOfDevices inputs (none unless
// set); an opened input raises MessageReceived for each short message it Receives while started.
using System;
using System.Collections.Generic;

namespace NAudio.Midi
{
    public class MidiInMessageEventArgs : EventArgs
    {
        public MidiInMessageEventArgs(int message, int timestamp)
        {
            RawMessage = message;
            Timestamp = timestamp;
        }

        /// <summary>
        /// The short message: status byte, then the two data bytes, lowest byte first.
        /// </summary>
        public int RawMessage { get; }

        public int Timestamp { get; }
    }

    public class MidiIn : IDisposable
    {
        private static readonly List<MidiIn> opened = new List<MidiIn>();
        private bool started;

        public static int NumberOfDevices { get; set; }

        /// <summary>
        /// The inputs open now, in opening order.
        /// </summary>
        public static IReadOnlyList<MidiIn> Opened
        {
            get { return opened; }
        }

        public MidiIn(int deviceNo)
        {
            if (deviceNo < 0 || deviceNo >= NumberOfDevices)
            {
                throw new ArgumentOutOfRangeException(nameof(deviceNo));
            }
            opened.Add(this);
        }

        public event EventHandler<MidiInMessageEventArgs> MessageReceived;

        public void Start()
        {
            started = true;
        }

        public void Stop()
        {
            started = false;
        }

        /// <summary>
        /// A short message arriving at the device.
        /// </summary>
        public void Receive(int rawMessage, int timestamp)
        {
            if (started)
            {
                MessageReceived?.Invoke(this, new MidiInMessageEventArgs(rawMessage, timestamp));
            }
        }

        public void Dispose()
        {
            Stop();
            opened.Remove(this);
        }
    }
}
