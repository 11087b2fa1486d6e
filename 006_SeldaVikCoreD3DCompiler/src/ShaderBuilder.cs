/*
 * Compiles the shader a ShaderDescriptor names, reading it from the ShaderDataStore file system,
 * into ShaderByteCode. Before each compile it points the include handler at the shader's own
 * directory, so quoted includes resolve next to the source. Failures are raised as
 * ShaderCompilationException. It also exposes the source's last write time and internal path for
 * caching callers.
 */
using System;
using System.IO;

using SeldaVik.Core.Graphics;

using SharpDX.D3DCompiler;

using Zio;

namespace SeldaVik.Core.D3DCompiler
{

    public class ShaderBuilder : IShaderByteCodeBuilder
    {
        private readonly ShaderDataStore dataStore;
        private readonly ShaderIncludeHandler includeHandler;

        public ShaderBuilder(ShaderDataStore dataStore, ShaderIncludeHandler includeHandler)
        {
            if (dataStore is null) throw new ArgumentNullException(nameof(dataStore));

            this.dataStore = dataStore;

            this.includeHandler = includeHandler;
        }

        public DateTime GetLastWriteTime(ShaderDescriptor shaderDescriptor)
        {
            return Directory.GetLastWriteTimeUtc(this.dataStore.FileSystem.ConvertPathToInternal(shaderDescriptor.Path));
        }

        public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor)
        {
            var fileEntry = this.dataStore.FileSystem.GetFileEntry(shaderDescriptor.Path);
            var includePath = fileEntry.Parent;

            // The include handler is shared state and is re-pointed on every call, so its local
            // root matches the shader being compiled now.
            this.includeHandler.AttachLocalFileSystem(this.dataStore.FileSystem, includePath.Path);

            var result = shaderDescriptor.Compile(this.dataStore.FileSystem, this.includeHandler.Include);

            // A result without bytecode counts as a failure even when no error flag is set.
            if (result.HasErrors || result.Bytecode == null)
            {
                throw new ShaderCompilationException(shaderDescriptor, result.Message);
            }

            var byteCode = new ShaderByteCode(shaderDescriptor.ShaderType, result);

            return byteCode;
        }

        public string ResolveShaderPath(ShaderDescriptor shaderDescriptor)
        {
            return this.dataStore.FileSystem.ConvertPathToInternal(shaderDescriptor.Path);
        }
    }
}
