/*
 * Encodes and decodes OSC bundles. Write puts the tag string and time tag first, then encodes each
 * element through its own BinaryData and prefixes it with its byte count, so nested bundles encode
 * recursively. Read walks the same layout back and hands each size-bounded element range to
 * OSCPacket.Unpack, which picks the message or bundle reader.
 */
using System;
using System.IO;

namespace SeldaVik
{
    /// <summary> An OSC bundle: "#bundle", a 64-bit NTP time tag, then each element (message or
    /// bundle) as its int32 size and its bytes. The time tag 1 means "immediately". </summary>
    /// ------------------------------------------------------------------------
    public class OSCBundle : OSCPacket
    {
        private const string BundleTag = "#bundle";

        public OSCBundle()
            : this(1)
        {
        }

        public OSCBundle(ulong timeTag)
        {
            this.TimeTag = timeTag;
        }

        public ulong TimeTag { get; }

        public override bool IsBundle()
        {
            return true;
        }

        public override void Append(object value)
        {
            if (!(value is OSCPacket)) throw new ArgumentException("A bundle holds only OSC messages and bundles", nameof(value));
            this.Values.Add(value);
        }

        protected override void Write(Stream stream)
        {
            WriteString(stream, BundleTag);
            // The ulong goes out as the same 64 bits through the long cast, and Read casts it
            // back, so values above long.MaxValue survive the round trip.
            WriteLong(stream, (long)this.TimeTag);

            foreach (OSCPacket element in this.Values)
            {
                byte[] bytes = element.BinaryData;
                WriteInt(stream, bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        internal static OSCBundle Read(byte[] data, int start, int end)
        {
            int position = start;
            if (ReadString(data, ref position, end) != BundleTag)
            {
                throw new InvalidDataException("OSC bundle does not start with #bundle");
            }

            var bundle = new OSCBundle((ulong)ReadLong(data, ref position, end));

            while (position < end)
            {
                int size = ReadInt(data, ref position, end);
                // Strings and blobs are padded, so every encoded element is a multiple of 4 bytes;
                // any other size means the layout is broken.
                if (size % 4 != 0) throw new InvalidDataException("OSC bundle element size is not a multiple of 4");
                // Also rejects a negative size read from the data.
                Require(position, size, end);
                // Unpack gets end = position + size, so one element can never read into the next.
                bundle.Values.Add(Unpack(data, position, position + size));
                position += size;
            }

            return bundle;
        }
    }
}
