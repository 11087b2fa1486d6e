using System;

namespace SeldaVik.Core.Inputs.Midi
{
    /// <summary>
    /// A note turned on or off on a MIDI input: channel 1 to 16, note 0 to 127, and its velocity
    /// as 0 to 1 (0 when the note is off).
    /// </summary>
    public class MidiNoteMessage : EventArgs
    {
        public MidiNoteMessage(int channel, int note, float value)
        {
            Channel = channel;
            Note = note;
            Value = value;
        }

        public int Channel { get; }

        public int Note { get; }

        public float Value { get; }
    }
}
