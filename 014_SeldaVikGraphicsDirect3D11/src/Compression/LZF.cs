using System;

namespace SeldaVik.Core.IO.Compression
{
    /// <summary>
    /// The LZF block format: a control byte below 32 is followed by that many plus one literal
    /// bytes; a larger one is a back reference whose top three bits give the length minus two
    /// (7 meaning a further length byte follows) and whose low five bits are the high part of the
    /// distance minus one, with the low byte of the distance next. Distances reach 8192 bytes back
    /// and a reference copies 3 to 264 bytes. Both directions return the number of bytes written,
    /// or 0 when the output buffer is too small.
    /// </summary>
    public class LZF
    {
        const int HashLog = 14;
        const int HashSize = 1 << HashLog;
        const int MaxLiteral = 1 << 5;
        const int MaxOffset = 1 << 13;
        const int MaxReference = (1 << 8) + (1 << 3);

        // Positions plus one, so zero marks an empty slot.
        readonly int[] hashTable = new int[HashSize];

        public int Compress(byte[] input, int inputLength, byte[] output, int outputLength)
        {
            Array.Clear(hashTable, 0, HashSize);

            int ip = 0;
            int op = 0;
            int lit = 0;

            if (inputLength == 0)
                return 0;
            if (outputLength < 1)
                return 0;
            int literalControl = op++;

            while (ip < inputLength - 2)
            {
                int hash = ((input[ip] << 16) | (input[ip + 1] << 8) | input[ip + 2]);
                hash = ((hash >> (24 - HashLog)) ^ (hash * 5)) & (HashSize - 1);
                int reference = hashTable[hash] - 1;
                hashTable[hash] = ip + 1;

                int offset = ip - reference - 1;
                if (reference >= 0 && offset < MaxOffset
                    && input[reference] == input[ip] && input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2])
                {
                    int maxLength = Math.Min(inputLength - ip, MaxReference);
                    int length = 3;
                    while (length < maxLength && input[reference + length] == input[ip + length])
                        length++;

                    // A reference takes up to three bytes, plus the control byte of the next run.
                    if (op + 4 > outputLength)
                        return 0;

                    // Closes the open literal run, or takes back its control byte when it is empty.
                    if (lit == 0)
                        op--;
                    else
                        output[literalControl] = (byte)(lit - 1);

                    int code = length - 2;
                    if (code < 7)
                    {
                        output[op++] = (byte)((code << 5) | (offset >> 8));
                    }
                    else
                    {
                        output[op++] = (byte)((7 << 5) | (offset >> 8));
                        output[op++] = (byte)(code - 7);
                    }
                    output[op++] = (byte)offset;

                    ip += length;
                    literalControl = op++;
                    lit = 0;
                }
                else
                {
                    if (!AppendLiteral(input, ref ip, output, outputLength, ref op, ref lit, ref literalControl))
                        return 0;
                }
            }

            while (ip < inputLength)
            {
                if (!AppendLiteral(input, ref ip, output, outputLength, ref op, ref lit, ref literalControl))
                    return 0;
            }

            if (lit == 0)
                op--;
            else
                output[literalControl] = (byte)(lit - 1);

            return op;
        }

        static bool AppendLiteral(byte[] input, ref int ip, byte[] output, int outputLength, ref int op, ref int lit, ref int literalControl)
        {
            // Room for this byte and for the control byte of a following run.
            if (op + 2 > outputLength)
                return false;

            output[op++] = input[ip++];
            lit++;
            if (lit == MaxLiteral)
            {
                output[literalControl] = (byte)(MaxLiteral - 1);
                literalControl = op++;
                lit = 0;
            }
            return true;
        }

        public unsafe int DecompressUnsafe(byte* input, int inputLength, byte* output, int outputLength)
        {
            int ip = 0;
            int op = 0;

            while (ip < inputLength)
            {
                int control = input[ip++];

                if (control < MaxLiteral)
                {
                    int count = control + 1;
                    if (op + count > outputLength || ip + count > inputLength)
                        return 0;
                    for (int i = 0; i < count; i++)
                        output[op++] = input[ip++];
                }
                else
                {
                    int length = control >> 5;
                    if (length == 7)
                    {
                        if (ip >= inputLength)
                            return 0;
                        length += input[ip++];
                    }
                    length += 2;

                    if (ip >= inputLength)
                        return 0;
                    int reference = op - ((control & 0x1f) << 8) - 1 - input[ip++];

                    if (reference < 0 || op + length > outputLength)
                        return 0;

                    // Byte by byte, because a reference may overlap the bytes it is producing.
                    for (int i = 0; i < length; i++)
                        output[op++] = output[reference++];
                }
            }

            return op;
        }
    }
}
