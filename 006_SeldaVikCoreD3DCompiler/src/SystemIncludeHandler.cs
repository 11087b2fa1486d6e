/*
 * Resolves the D3D compiler's include requests from files only. System includes are looked up at
 * the root of the file system given at construction, and local includes under
 * LocalFileSystemRootPath in LocalFileSystem. Any name that is not found yields null.
 * ShaderIncludeHandler sets the local fields before each compile.
 */
using System;
using System.IO;

using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.D3DCompiler
{
    public class SystemIncludeHandler : Include, ICallbackable, IDisposable
    {
        private readonly IFileSystem fileSystem;
        public IFileSystem LocalFileSystem;

        public UPath LocalFileSystemRootPath;

        public SystemIncludeHandler(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public void Close(System.IO.Stream stream)
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        public System.IO.Stream Open(IncludeType type, string fileName, System.IO.Stream parentStream)
        {
            switch (type)
            {
                case IncludeType.System:

                    // The requested name becomes an absolute path under the root, so "sub/a.hlsli"
                    // opens "/sub/a.hlsli".
                    var systemPath = "/" + fileName;
                    if (this.fileSystem.FileExists(systemPath))
                    {
                        return this.fileSystem.OpenFile(systemPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);

                    }
                    break;

                case IncludeType.Local:

                    if (LocalFileSystem != null)
                    {
                        // UPath's slash operator joins the root and the requested name. With root
                        // "/shaders" and name "light.hlsl", the lookup is "/shaders/light.hlsl".
                        var localPath = LocalFileSystemRootPath / fileName;

                        if (LocalFileSystem != null && LocalFileSystem.FileExists(localPath))
                        {
                            return LocalFileSystem.OpenFile(localPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
                        }
                    }
                    break;
            }

            return null;
        }

        public IDisposable Shadow { get; set; }

        public void Dispose()
        {

        }
    }
}
