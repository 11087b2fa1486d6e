// Stand-in for the BASS audio library's .NET wrapper (Un4seen.Bass.Bass), which is not served here
// and needs a sound device that no machine here has (see README.md). Streams are made from WAV
// (PCM) data in memory; a channel keeps its state (stopped, playing, paused) and its
// position in bytes, which advances with the wall clock while it plays (at the stream's byte rate,
// up to its length). Nothing is heard. An FFT read answers the spectrum of the PCM data at the
// channel's position.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Un4seen.Bass
{
    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
    }

    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0,
    }

    public enum BASSError
    {
        BASS_OK = 0,
        BASS_ERROR_HANDLE = 5,
        BASS_ERROR_INIT = 8,
        BASS_ERROR_FILEFORM = 41,
    }

    public enum BASSActive
    {
        BASS_ACTIVE_STOPPED = 0,
        BASS_ACTIVE_PLAYING = 1,
        BASS_ACTIVE_PAUSED = 3,
    }

    public enum BASSData
    {
        BASS_DATA_FFT1024 = unchecked((int)0x80000002),
    }

    public static class Bass
    {
        private class Stream
        {
            public byte[] Pcm;
            public int Frequency;
            public int Channels;
            public int BytesPerSample;
            public BASSActive State;
            public long Position;
            public Stopwatch Clock = new Stopwatch();
            public long PositionAtStart;

            public long ByteRate => (long)Frequency * Channels * BytesPerSample;

            public long CurrentPosition()
            {
                if (State != BASSActive.BASS_ACTIVE_PLAYING)
                    return Position;
                long position = PositionAtStart + (long)(Clock.Elapsed.TotalSeconds * ByteRate);
                return Math.Min(position, Pcm.Length);
            }
        }

        private static readonly Dictionary<int, Stream> streams = new Dictionary<int, Stream>();
        private static int nextHandle = 1;
        private static bool initialized;
        private static BASSError lastError;

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            // Every call succeeds here: device, freq and win are ignored, and a second call also
            // returns true. BASS fails a second initialisation of the same device with
            // BASS_ERROR_ALREADY.
            initialized = true;
            return Ok();
        }

        public static BASSError BASS_ErrorGetCode()
        {
            return lastError;
        }

        public static int BASS_StreamCreateFile(IntPtr memory, long offset, long length, BASSFlag flags)
        {
            if (!initialized)
                return FailHandle(BASSError.BASS_ERROR_INIT);
            // The bytes are copied here, so the caller's memory may be freed once the call
            // returns. BASS plays a memory stream from the caller's memory directly, and that
            // memory must stay valid until the stream is freed.
            byte[] data = new byte[length];
            Marshal.Copy(new IntPtr(memory.ToInt64() + offset), data, 0, (int)length);
            return CreateStream(data, 0, length);
        }

        private static int CreateStream(byte[] data, long offset, long length)
        {
            // A RIFF WAVE file: the "fmt " chunk gives the format, the "data" chunk the samples.
            using (var reader = new BinaryReader(new MemoryStream(data, (int)offset, (int)length)))
            {
                if (length < 12 || new string(reader.ReadChars(4)) != "RIFF")
                    return FailHandle(BASSError.BASS_ERROR_FILEFORM);
                reader.ReadInt32();
                if (new string(reader.ReadChars(4)) != "WAVE")
                    return FailHandle(BASSError.BASS_ERROR_FILEFORM);

                var stream = new Stream();
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        reader.ReadInt16();
                        stream.Channels = reader.ReadInt16();
                        stream.Frequency = reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadInt16();
                        stream.BytesPerSample = reader.ReadInt16() / 8;
                    }
                    else if (id == "data")
                    {
                        stream.Pcm = reader.ReadBytes((int)Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position));
                    }
                    reader.BaseStream.Position = Math.Min(next, reader.BaseStream.Length);
                }

                if (stream.Pcm == null || stream.Channels == 0 || stream.BytesPerSample == 0 || stream.Frequency == 0)
                    return FailHandle(BASSError.BASS_ERROR_FILEFORM);

                int handle = nextHandle++;
                streams[handle] = stream;
                Ok();
                return handle;
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            return streams.Remove(handle) ? Ok() : Fail(BASSError.BASS_ERROR_HANDLE);
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            if (!streams.TryGetValue(handle, out var stream))
                return Fail(BASSError.BASS_ERROR_HANDLE);
            long position = restart ? 0 : stream.CurrentPosition();
            if (position >= stream.Pcm.Length)
                position = 0;
            stream.PositionAtStart = position;
            stream.Position = position;
            stream.State = BASSActive.BASS_ACTIVE_PLAYING;
            stream.Clock.Restart();
            return Ok();
        }

        public static bool BASS_ChannelPause(int handle)
        {
            if (!streams.TryGetValue(handle, out var stream))
                return Fail(BASSError.BASS_ERROR_HANDLE);
            // Any known channel is paused here, even one that is stopped or already paused. BASS
            // fails with BASS_ERROR_NOPLAY when the channel is not playing.
            stream.Position = stream.CurrentPosition();
            stream.State = BASSActive.BASS_ACTIVE_PAUSED;
            stream.Clock.Stop();
            return Ok();
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            // An unknown handle gives -1 here but leaves BASS_ErrorGetCode unchanged; BASS sets
            // BASS_ERROR_HANDLE. The same holds for the position and byte-to-seconds calls below.
            return streams.TryGetValue(handle, out var stream) ? stream.Pcm.Length : -1;
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            return streams.TryGetValue(handle, out var stream) ? stream.CurrentPosition() : -1;
        }

        /// <summary>Seeks to a time in seconds.</summary>
        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            if (!streams.TryGetValue(handle, out var stream))
                return Fail(BASSError.BASS_ERROR_HANDLE);
            int frame = stream.Channels * stream.BytesPerSample;
            // A time past the end is clamped to the length here, and a negative time to 0. BASS
            // refuses a position beyond the end with BASS_ERROR_POSITION.
            long position = Math.Max(0, Math.Min((long)(seconds * stream.ByteRate) / frame * frame, stream.Pcm.Length));
            stream.Position = position;
            stream.PositionAtStart = position;
            stream.Clock.Restart();
            return Ok();
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long position)
        {
            if (!streams.TryGetValue(handle, out var stream) || position < 0)
                return -1;
            return (double)position / stream.ByteRate;
        }

        /// <summary>
        /// Fills buffer with the magnitudes of the first half of a 1024-sample FFT (mono mix) of
        /// the samples at the channel's position; returns the bytes read.
        /// </summary>
        public static int BASS_ChannelGetData(int handle, float[] buffer, int length)
        {
            if (!streams.TryGetValue(handle, out var stream))
                return FailHandle(BASSError.BASS_ERROR_HANDLE) - 1;
            // The length argument, which carries the BASSData flags, is ignored here: every call
            // answers a 1024-sample FFT. No window is applied to the samples, whereas BASS applies
            // a Hann window unless told not to.
            const int size = 1024;
            int frame = stream.Channels * stream.BytesPerSample;
            long start = stream.CurrentPosition() / frame * frame;
            var real = new double[size];
            for (int i = 0; i < size; i++)
            {
                long at = start + (long)i * frame;
                if (at + frame > stream.Pcm.Length)
                    break;
                double sum = 0;
                for (int c = 0; c < stream.Channels; c++)
                    sum += Sample(stream, at + c * stream.BytesPerSample);
                real[i] = sum / stream.Channels;
            }
            int bins = Math.Min(size / 2, buffer.Length);
            for (int k = 0; k < bins; k++)
            {
                double re = 0, im = 0;
                for (int n = 0; n < size; n++)
                {
                    double angle = 2 * Math.PI * k * n / size;
                    re += real[n] * Math.Cos(angle);
                    im -= real[n] * Math.Sin(angle);
                }
                buffer[k] = (float)(Math.Sqrt(re * re + im * im) / size);
            }
            Ok();
            return bins * sizeof(float);
        }

        private static double Sample(Stream stream, long at)
        {
            switch (stream.BytesPerSample)
            {
                case 1: return (stream.Pcm[at] - 128) / 128.0;
                case 2: return BitConverter.ToInt16(stream.Pcm, (int)at) / 32768.0;
                case 3: return ((stream.Pcm[at] << 8 | stream.Pcm[at + 1] << 16 | stream.Pcm[at + 2] << 24) >> 8) / 8388608.0;
                default: return BitConverter.ToInt32(stream.Pcm, (int)at) / 2147483648.0;
            }
        }

        private static bool Ok()
        {
            lastError = BASSError.BASS_OK;
            return true;
        }

        private static int FailHandle(BASSError error)
        {
            lastError = error;
            return 0;
        }

        private static bool Fail(BASSError error)
        {
            lastError = error;
            return false;
        }
    }
}
