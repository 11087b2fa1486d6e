using System;

namespace SeldaVik.Core.Inputs.Midi
{
    /// <summary>
    /// A controller change on a MIDI input: channel 1 to 16, controller 0 to 127, and its value
    /// as 0 to 1.
    /// </summary>
    public class MidiControlMessage : EventArgs
    {
        public MidiControlMessage(int channel, int control, float value)
        {
            Channel = channel;
            Control = control;
            Value = value;
        }

        public int Channel { get; }

        public int Control { get; }

        public float Value { get; }
    }
}
