using System;
using Un4seen.Bass;

namespace SeldaVik.Core.Multimedia.Audio
{
    /// <summary>
    /// The bytes of an audio file, loaded once; each channel made from them plays them from
    /// memory.
    /// </summary>
    public class AudioData
    {
        private readonly byte[] data;

        public AudioData(byte[] data)
        {
            this.data = data;
        }

        public unsafe AudioChannel CreateChannel()
        {
            int handle;
            fixed (byte* p = data)
            {
                handle = Bass.BASS_StreamCreateFile((IntPtr)p, 0, data.Length, BASSFlag.BASS_DEFAULT);
            }
            if (handle == 0)
                throw new InvalidOperationException($"Audio stream not created ({Bass.BASS_ErrorGetCode()})");
            return new AudioChannel(handle);
        }
    }
}
