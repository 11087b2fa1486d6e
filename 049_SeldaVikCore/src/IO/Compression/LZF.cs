namespace SeldaVik.Core.IO.Compression
{
    /// <summary>
    /// The LZF codec. A control byte below 32 starts a run of that many plus one literal bytes;
    /// any other holds in its top three bits the length of a back reference less two (7 meaning a
    /// further length byte follows) and in its low five bits the high bits of the offset less one,
    /// whose low byte follows.
    /// </summary>
    public class LZF
    {
        private const int HLOG = 14;
        private const int HSIZE = 1 << HLOG;
        private const int MAX_LIT = 1 << 5;
        private const int MAX_OFF = 1 << 13;
        private const int MAX_REF = (1 << 8) + (1 << 3);

        private static int Hash(uint h)
        {
            return (int)((((h ^ (h << 5)) >> (3 * 8 - HLOG)) - h * 5) & (HSIZE - 1));
        }

        /// <summary>
        /// Compresses inputLength bytes of input into output. Returns the compressed length, or 0
        /// if the result does not fit in outputLength bytes.
        /// </summary>
        public int Compress(byte[] input, int inputLength, byte[] output, int outputLength)
        {
            var hashTable = new int[HSIZE];
            int iidx = 0;
            int oidx = 0;
            int lit = 0;
            uint hval = inputLength > 1 ? (uint)((input[0] << 8) | input[1]) : 0;

            while (true)
            {
                if (iidx < inputLength - 2)
                {
                    hval = (hval << 8) | input[iidx + 2];
                    int slot = Hash(hval);
                    int reference = hashTable[slot];
                    hashTable[slot] = iidx;

                    int off = iidx - reference - 1;
                    if (off < MAX_OFF && iidx + 4 < inputLength && reference > 0
                        && input[reference] == input[iidx]
                        && input[reference + 1] == input[iidx + 1]
                        && input[reference + 2] == input[iidx + 2])
                    {
                        int len = 2;
                        int maxlen = inputLength - iidx - len;
                        if (maxlen > MAX_REF) maxlen = MAX_REF;

                        if (oidx + lit + 1 + 3 >= outputLength)
                            return 0;

                        do
                            len++;
                        while (len < maxlen && input[reference + len] == input[iidx + len]);

                        if (lit != 0)
                        {
                            output[oidx++] = (byte)(lit - 1);
                            for (int i = iidx - lit; i < iidx; i++)
                                output[oidx++] = input[i];
                            lit = 0;
                        }

                        len -= 2;
                        iidx++;

                        if (len < 7)
                        {
                            output[oidx++] = (byte)((off >> 8) + (len << 5));
                        }
                        else
                        {
                            output[oidx++] = (byte)((off >> 8) + (7 << 5));
                            output[oidx++] = (byte)(len - 7);
                        }
                        output[oidx++] = (byte)off;

                        iidx += len - 1;
                        hval = (uint)((input[iidx] << 8) | input[iidx + 1]);

                        hval = (hval << 8) | input[iidx + 2];
                        hashTable[Hash(hval)] = iidx;
                        iidx++;

                        hval = (hval << 8) | input[iidx + 2];
                        hashTable[Hash(hval)] = iidx;
                        iidx++;
                        continue;
                    }
                }
                else if (iidx == inputLength)
                {
                    break;
                }

                lit++;
                iidx++;

                if (lit == MAX_LIT)
                {
                    if (oidx + 1 + MAX_LIT >= outputLength)
                        return 0;

                    output[oidx++] = (byte)(MAX_LIT - 1);
                    for (int i = iidx - lit; i < iidx; i++)
                        output[oidx++] = input[i];
                    lit = 0;
                }
            }

            if (lit != 0)
            {
                if (oidx + lit + 1 >= outputLength)
                    return 0;

                output[oidx++] = (byte)(lit - 1);
                for (int i = iidx - lit; i < iidx; i++)
                    output[oidx++] = input[i];
            }

            return oidx;
        }

        /// <summary>
        /// Decompresses inputLength bytes at input into output. Returns the decompressed length,
        /// or 0 if the data is corrupt or does not fit in outputLength bytes.
        /// </summary>
        public unsafe int DecompressUnsafe(byte* input, int inputLength, byte* output, int outputLength)
        {
            int iidx = 0;
            int oidx = 0;

            while (iidx < inputLength)
            {
                int ctrl = input[iidx++];

                if (ctrl < MAX_LIT)
                {
                    ctrl++;
                    if (oidx + ctrl > outputLength || iidx + ctrl > inputLength)
                        return 0;

                    while (ctrl-- != 0)
                        output[oidx++] = input[iidx++];
                }
                else
                {
                    int len = ctrl >> 5;
                    int reference = oidx - ((ctrl & 0x1f) << 8) - 1;

                    if (len == 7)
                        len += input[iidx++];

                    reference -= input[iidx++];

                    if (oidx + len + 2 > outputLength || reference < 0)
                        return 0;

                    len += 2;
                    while (len-- != 0)
                        output[oidx++] = output[reference++];
                }
            }

            return oidx;
        }
    }
}
