/*
 * Owns one ShaderPartsNativeInclude with a fixed system-include file system, and lets callers set
 * the parts it tries first and the local root for quoted includes. Include returns that same
 * object, so the last values attached stay in effect until they are replaced.
 */
using System.Collections.Generic;

using SeldaVik.Core.Graphics;

using SharpDX;
using SharpDX.D3DCompiler;

using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.D3DCompiler
{
    public class ShaderPartsIncludeHandler
    {
        private ShaderPartsNativeInclude systemIncludeHandler;

        public ShaderPartsIncludeHandler(IFileSystem systemIncludeFileSystem)
        {
            this.systemIncludeHandler = new ShaderPartsNativeInclude(systemIncludeFileSystem);
        }

        public void AttachParts(IReadOnlyList<IShaderPart> shaderParts)
        {
            this.systemIncludeHandler.ShaderParts = shaderParts;
        }

        public void AttachLocalFileSystem(IFileSystem fileSystem, UPath rootPath)
        {
            this.systemIncludeHandler.LocalFileSystem = fileSystem;
            this.systemIncludeHandler.LocalFileSystemRootPath = rootPath;
        }

        public Include Include { get => this.systemIncludeHandler; }
    }
}
