/*
 * Owns one SystemIncludeHandler whose system-include file system is fixed at construction, and
 * lets callers re-point its local file system and root. Include returns that same object, so each
 * AttachLocalFileSystem call affects every later compile that uses it.
 */
using SharpDX;
using SharpDX.D3DCompiler;

using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.D3DCompiler
{
    public class ShaderIncludeHandler
    {
        private SystemIncludeHandler systemIncludeHandler;

        public ShaderIncludeHandler(IFileSystem systemIncludeFileSystem)
        {
            this.systemIncludeHandler = new SystemIncludeHandler(systemIncludeFileSystem);
        }

        public void AttachLocalFileSystem(IFileSystem fileSystem, UPath rootPath)
        {
            this.systemIncludeHandler.LocalFileSystem = fileSystem;
            this.systemIncludeHandler.LocalFileSystemRootPath = rootPath;
        }

        public Include Include { get => this.systemIncludeHandler; }
    }
}
