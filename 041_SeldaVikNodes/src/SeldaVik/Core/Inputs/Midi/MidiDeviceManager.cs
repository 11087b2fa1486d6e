using System;
using System.Collections.Generic;
using NAudio.Midi;

namespace SeldaVik.Core.Inputs.Midi
{
    /// <summary>
    /// Opens every MIDI input of the machine and hands on the notes and controller changes that
    /// arrive on any of them. Data bytes (0 to 127) are handed on as 0 to 1.
    /// </summary>
    public class MidiDeviceManager : IDisposable
    {
        private readonly List<MidiIn> devices = new List<MidiIn>();
        private int clockDevice;

        public event EventHandler<MidiNoteMessage> NoteReceived;
        public event EventHandler<MidiControlMessage> ControlMessageReceived;

        public MidiDeviceManager()
        {
            for (int i = 0; i < MidiIn.NumberOfDevices; i++)
            {
                var device = new MidiIn(i);
                device.MessageReceived += Device_MessageReceived;
                device.Start();
                devices.Add(device);
            }
        }

        /// <summary>
        /// Keeps the index of the input that supplies the clock.
        /// </summary>
        public void SetClockDevice(int index)
        {
            clockDevice = index;
        }

        private void Device_MessageReceived(object sender, MidiInMessageEventArgs e)
        {
            int status = e.RawMessage & 0xF0;
            int channel = (e.RawMessage & 0x0F) + 1;
            int data1 = (e.RawMessage >> 8) & 0x7F;
            float data2 = ((e.RawMessage >> 16) & 0x7F) / 127f;

            switch (status)
            {
                case 0x80:
                    NoteReceived?.Invoke(this, new MidiNoteMessage(channel, data1, 0f));
                    break;
                case 0x90:
                    NoteReceived?.Invoke(this, new MidiNoteMessage(channel, data1, data2));
                    break;
                case 0xB0:
                    ControlMessageReceived?.Invoke(this, new MidiControlMessage(channel, data1, data2));
                    break;
            }
        }

        public void Dispose()
        {
            foreach (var device in devices)
            {
                device.MessageReceived -= Device_MessageReceived;
                device.Dispose();
            }
            devices.Clear();
        }
    }
}
