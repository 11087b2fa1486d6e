/*
 * Returns shader bytecode by reading a precompiled blob from the file system instead of assembling
 * anything. The file is chosen only by the unique id, and the descriptor contributes only its
 * shader type to the result.
 */
namespace SeldaVik.Core.D3DCompiler
{
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.IO;
    using SeldaVik.Core.Serialization;

    public class EmbeddedShaderPartsAssembler : IShaderPartsAssembler
    {
        private readonly IFileSystem fs;
        private readonly ISerializationService serializationService;

        public EmbeddedShaderPartsAssembler(IFileSystem fs, ISerializationService serializationService)
        {
            this.fs = fs;
            this.serializationService = serializationService;
        }

        public ShaderByteCode Assemble(System.Guid uniqueId, ShaderDescriptor shaderDescriptor, params IShaderPart[] shaderParts)
        {
            // Guid.ToString() gives the hyphenated 32-digit form, so an id yields a relative path
            // such as app\state\xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.bin.
            var path = $"app\\state\\{uniqueId.ToString()}.bin";
            return new ShaderByteCode(shaderDescriptor.ShaderType, fs.LoadBytes(path));
        }

        private class WriteOnlyBinarySerializer : IBinarySerializable
        {
            private byte[] data;

            public WriteOnlyBinarySerializer(byte[] data)
            {
                this.data = data;
            }

            public byte[] BinaryData { get => this.data; }
            public void LoadBinaryData(byte[] data) { }
        }
    }
}
