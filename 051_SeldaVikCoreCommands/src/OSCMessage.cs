/*
 * Builds, encodes and decodes OSC messages. Append checks each argument's type through TypeTag
 * before storing it in Values. Write emits the address, then a type tag string built by the same
 * TypeTag, then each argument's bytes in order. Read reverses this: it reads the tag string first
 * and then consumes bytes for each tag, so tags and data must match one for one.
 */
using System;
using System.IO;

namespace SeldaVik
{
    /// <summary> An OSC message: an address pattern and its arguments. Arguments are int32 (i),
    /// float32 (f), string (s) and blob (b), with the OSC 1.0 extra types int64 (h), double (d)
    /// and true/false (T/F); a Guid travels as 16 bytes under the tag g. </summary>
    /// ------------------------------------------------------------------------
    public class OSCMessage : OSCPacket
    {
        public OSCMessage(string address)
        {
            // Read also builds messages through this constructor, so a received address without
            // the leading '/' throws ArgumentException rather than InvalidDataException.
            if (address == null) throw new ArgumentNullException(nameof(address));
            if (!address.StartsWith("/")) throw new ArgumentException("An OSC address starts with '/'", nameof(address));
            this.Address = address;
        }

        public string Address { get; }

        public override bool IsBundle()
        {
            return false;
        }

        public override void Append(object value)
        {
            // checked here so a wrong argument fails where it is added, not when the message is sent
            TypeTag(value);
            this.Values.Add(value);
        }

        private static char TypeTag(object value)
        {
            switch (value)
            {
                case int _: return 'i';
                case float _: return 'f';
                case string _: return 's';
                case byte[] _: return 'b';
                case long _: return 'h';
                case double _: return 'd';
                // The bool is carried by the tag alone, as T or F, with no data bytes.
                case bool b: return b ? 'T' : 'F';
                case Guid _: return 'g';
                default:
                    throw new ArgumentException("OSC can not carry a value of type " + (value == null ? "null" : value.GetType().FullName));
            }
        }

        protected override void Write(Stream stream)
        {
            WriteString(stream, this.Address);

            // Example: Values {1, "x", true} give the tag string ",isT", which takes 8 bytes once
            // its null and padding are added.
            char[] tags = new char[this.Values.Count + 1];
            tags[0] = ',';
            for (int i = 0; i < this.Values.Count; i++)
            {
                tags[i + 1] = TypeTag(this.Values[i]);
            }
            WriteString(stream, new string(tags));

            foreach (object value in this.Values)
            {
                switch (value)
                {
                    case int i: WriteInt(stream, i); break;
                    // The float's bits are reinterpreted as an int in machine byte order, and
                    // WriteInt then writes them big-endian; Read undoes the same two steps.
                    case float f: WriteInt(stream, BitConverter.ToInt32(BitConverter.GetBytes(f), 0)); break;
                    case string s: WriteString(stream, s); break;
                    case byte[] b: WriteBlob(stream, b); break;
                    case long l: WriteLong(stream, l); break;
                    case double d: WriteLong(stream, BitConverter.DoubleToInt64Bits(d)); break;
                    // Bools have no case here because their tags carry them. The Guid's 16 bytes
                    // go out in the order ToByteArray gives, which new Guid(byte[]) reads back.
                    case Guid g: stream.Write(g.ToByteArray(), 0, 16); break;
                }
            }
        }

        internal static OSCMessage Read(byte[] data, int start, int end)
        {
            int position = start;
            var message = new OSCMessage(ReadString(data, ref position, end));

            string tags = ReadString(data, ref position, end);
            // A type tag string must start with ','; each character after it names one argument.
            if (tags.Length == 0 || tags[0] != ',')
            {
                throw new InvalidDataException("OSC message has no type tag string");
            }

            // Tags are read left to right, and each one advances position past its own bytes, so a
            // tag that does not match the data shifts every later read.
            for (int i = 1; i < tags.Length; i++)
            {
                switch (tags[i])
                {
                    case 'i': message.Values.Add(ReadInt(data, ref position, end)); break;
                    case 'f': message.Values.Add(BitConverter.ToSingle(BitConverter.GetBytes(ReadInt(data, ref position, end)), 0)); break;
                    case 's': message.Values.Add(ReadString(data, ref position, end)); break;
                    case 'b': message.Values.Add(ReadBlob(data, ref position, end)); break;
                    case 'h': message.Values.Add(ReadLong(data, ref position, end)); break;
                    case 'd': message.Values.Add(BitConverter.Int64BitsToDouble(ReadLong(data, ref position, end))); break;
                    case 'T': message.Values.Add(true); break;
                    case 'F': message.Values.Add(false); break;
                    case 'g':
                        // A Guid has no length field, so its 16 bytes are checked against end
                        // before the copy.
                        Require(position, 16, end);
                        byte[] guid = new byte[16];
                        Buffer.BlockCopy(data, position, guid, 0, 16);
                        position += 16;
                        message.Values.Add(new Guid(guid));
                        break;
                    default:
                        // An unknown tag stops the read, because the size of its data, and so
                        // where later arguments start, is not known.
                        throw new InvalidDataException("Unknown OSC type tag '" + tags[i] + "'");
                }
            }

            return message;
        }
    }
}
