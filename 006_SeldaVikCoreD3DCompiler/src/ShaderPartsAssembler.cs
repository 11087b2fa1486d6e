/*
 * Compiles a shader whose system includes can come from supplied parts as well as from files.
 * Assemble points the shared include handler at the shader's directory and at the given parts,
 * then compiles with the descriptor's settings. On success it registers the bytes with the
 * serialization service under the caller's id and returns the bytecode. Both attach calls must
 * come before the compile, because the handler keeps whatever was attached last.
 */
using System;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Serialization;

using SharpDX.D3DCompiler;

using Zio;

namespace SeldaVik.Core.D3DCompiler
{
    public class ShaderPartsAssembler : IShaderPartsAssembler
    {
        private readonly ShaderDataStore dataStore;
        private readonly ShaderPartsIncludeHandler includeHandler;
        private readonly ISerializationService serializationService;

        public ShaderPartsAssembler(ShaderDataStore dataStore, ShaderPartsIncludeHandler includeHandler,  ISerializationService serializationService)
        {
            if (dataStore is null) throw new ArgumentNullException(nameof(dataStore));

            this.dataStore = dataStore;

            this.includeHandler = includeHandler;
            this.serializationService = serializationService;
        }

        public ShaderByteCode Assemble(Guid uniqueId, ShaderDescriptor shaderDescriptor, params IShaderPart[] shaderParts)
        {
            var fileEntry = this.dataStore.FileSystem.GetFileEntry(shaderDescriptor.Path);
            var includePath = fileEntry.Parent;

            this.includeHandler.AttachLocalFileSystem(this.dataStore.FileSystem, includePath.Path);
            // These parts replace any from an earlier call. With an empty array, system includes
            // fall back to the file system.
            this.includeHandler.AttachParts(shaderParts);

            var result = shaderDescriptor.Compile(this.dataStore.FileSystem, this.includeHandler.Include);

            if (result.HasErrors || result.Bytecode == null)
            {
                throw new ShaderCompilationException(shaderDescriptor, result.Message);
            }

            var byteCode = new ShaderByteCode(shaderDescriptor.ShaderType, result);

            // This runs only after a successful compile, so a failed compile registers nothing
            // under uniqueId.
            this.serializationService.AttachBinarySerializer(uniqueId, new WriteOnlyBinarySerializer(byteCode.Data));

            return byteCode;
        }

        private class WriteOnlyBinarySerializer : IBinarySerializable
        {
            private byte[] data;

            public WriteOnlyBinarySerializer(byte[] data)
            {
                this.data = data;
            }

            public byte[] BinaryData => this.data;

            public void LoadBinaryData(byte[] data)
            {
                
            }
        }
    }
}
