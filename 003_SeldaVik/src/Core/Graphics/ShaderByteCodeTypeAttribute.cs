using System;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// The kind of bytecode a script node's source compiles to.
    /// </summary>
    public class ShaderByteCodeTypeAttribute : Attribute
    {
        public readonly ShaderByteCodeType ByteCodeType;

        public ShaderByteCodeTypeAttribute(ShaderByteCodeType byteCodeType)
        {
            this.ByteCodeType = byteCodeType;
        }
    }
}
