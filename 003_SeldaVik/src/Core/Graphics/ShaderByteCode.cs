/*
 * Pairs a byte-code kind with its bytes; the constructor rejects a null array, and Data hands back
 * the stored array itself, so callers share it and can change its contents.
 */
using System;

namespace SeldaVik.Core.Graphics
{
    public class ShaderByteCode
    {
        public readonly ShaderByteCodeType byteCodeType;
        private readonly byte[] data;
        public byte[] Data => data;

        public ShaderByteCode(ShaderByteCodeType byteCodeType, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            this.byteCodeType = byteCodeType;
            this.data = data;
        }
    }
}
