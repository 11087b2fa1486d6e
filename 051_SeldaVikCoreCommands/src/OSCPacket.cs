/*
 * Holds the shared OSC wire format: big-endian integer codecs, padded string and blob codecs, and
 * the dispatch from raw bytes to the message or bundle reader. Subclasses fill Values and
 * implement Write, and BinaryData runs Write into a fresh MemoryStream on every access. Each
 * reader takes position by reference and an exclusive end, and advances only after Require has
 * checked the bytes lie before end, so malformed input raises InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SeldaVik
{
    /// <summary> An OSC 1.0 packet: a message or a bundle. Values holds the message arguments or
    /// the bundle elements; BinaryData encodes the packet and Unpack decodes one. Numbers are
    /// big-endian, strings are null-terminated and, like blobs, padded to 4 bytes. </summary>
    /// ------------------------------------------------------------------------
    public abstract class OSCPacket
    {
        /// <summary>
        /// Throws on invalid UTF-8 when decoding and on invalid surrogates when encoding; writes no
        /// byte order mark.
        /// </summary>
        protected static readonly Encoding TextEncoding = new UTF8Encoding(false, true);

        public List<object> Values { get; } = new List<object>();

        public abstract bool IsBundle();

        public abstract void Append(object value);

        public byte[] BinaryData
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    this.Write(stream);
                    return stream.ToArray();
                }
            }
        }

        protected abstract void Write(Stream stream);

        public static OSCPacket Unpack(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            return Unpack(data, data.Length);
        }

        /// <summary>
        /// Decodes only the first length bytes, as when a receive buffer is larger than the
        /// datagram in it.
        /// </summary>
        public static OSCPacket Unpack(byte[] data, int length)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (length < 0 || length > data.Length) throw new ArgumentOutOfRangeException(nameof(length));
            return Unpack(data, 0, length);
        }

        protected static OSCPacket Unpack(byte[] data, int start, int end)
        {
            // A bundle begins with "#bundle" plus its null, which is 8 bytes, while a message
            // address begins with '/', so the first byte decides.
            if (end - start >= 8 && data[start] == (byte)'#')
            {
                return OSCBundle.Read(data, start, end);
            }
            return OSCMessage.Read(data, start, end);
        }

        protected static void WriteInt(Stream stream, int value)
        {
            // Most significant byte first: 258 goes out as 00 00 01 02.
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        protected static void WriteLong(Stream stream, long value)
        {
            WriteInt(stream, (int)(value >> 32));
            WriteInt(stream, (int)value);
        }

        protected static void WriteString(Stream stream, string value)
        {
            byte[] bytes = TextEncoding.GetBytes(value);
            // A null inside the text would end the string early when it is read back.
            if (Array.IndexOf(bytes, (byte)0) >= 0) throw new ArgumentException("An OSC string can not hold a null character");
            stream.Write(bytes, 0, bytes.Length);
            // one null terminates the string, then nulls up to a multiple of 4
            stream.WriteByte(0);
            // Example: "abc" takes 3 + 1 = 4 bytes and gets no padding; "abcd" takes 5 and gets 3
            // more nulls; "" becomes 4 nulls.
            WritePadding(stream, bytes.Length + 1);
        }

        protected static void WriteBlob(Stream stream, byte[] value)
        {
            WriteInt(stream, value.Length);
            stream.Write(value, 0, value.Length);
            WritePadding(stream, value.Length);
        }

        private static void WritePadding(Stream stream, int length)
        {
            for (int i = length; i < Padded(length); i++)
            {
                stream.WriteByte(0);
            }
        }

        protected static int Padded(int length)
        {
            // Rounds up to a multiple of 4: 5 gives 8, 8 stays 8, and 0 stays 0.
            return (length + 3) & ~3;
        }

        protected static void Require(int position, int count, int end)
        {
            // Comparing with end - position avoids overflowing position + count. A negative count,
            // such as a size read from the data, is rejected too.
            if (count < 0 || count > end - position)
            {
                throw new InvalidDataException("OSC packet is truncated");
            }
        }

        protected static int ReadInt(byte[] data, ref int position, int end)
        {
            Require(position, 4, end);
            // The first byte, shifted by 24, lands in the sign bit, so negative ints come back
            // without extra handling.
            int value = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
            position += 4;
            return value;
        }

        protected static long ReadLong(byte[] data, ref int position, int end)
        {
            long high = ReadInt(data, ref position, end);
            // The uint cast stops sign extension, which would otherwise set all the high 32 bits
            // whenever the low word is negative.
            long low = (uint)ReadInt(data, ref position, end);
            return (high << 32) | low;
        }

        protected static string ReadString(byte[] data, ref int position, int end)
        {
            // Math.Max keeps the count from going negative when position has passed end.
            int terminator = Array.IndexOf(data, (byte)0, position, Math.Max(0, end - position));
            if (terminator < 0)
            {
                throw new InvalidDataException("OSC string is not terminated");
            }
            string value = TextEncoding.GetString(data, position, terminator - position);
            int next = position + Padded(terminator - position + 1);
            // Checks that the padding after the terminator also lies before end.
            Require(position, next - position, end);
            position = next;
            return value;
        }

        protected static byte[] ReadBlob(byte[] data, ref int position, int end)
        {
            int length = ReadInt(data, ref position, end);
            Require(position, length, end);
            // The first Require catches a negative or too-long length; this one checks the padding
            // after it.
            Require(position, Padded(length), end);
            byte[] value = new byte[length];
            Buffer.BlockCopy(data, position, value, 0, length);
            position += Padded(length);
            return value;
        }
    }
}
