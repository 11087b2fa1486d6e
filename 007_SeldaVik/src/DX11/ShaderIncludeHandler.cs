/*
 * Resolves HLSL include requests for the D3D compiler. Quoted (local) includes are read from one
 * file system and every other kind from a second. Null is returned when that file system is absent
 * or lacks the file. Streams handed out are disposed again in Close.
 */
using SharpDX.D3DCompiler;
using Zio;
using System;
using System.IO;

namespace SeldaVik.DX11
{
    public class ShaderIncludeHandler : SharpDX.CallbackBase, SharpDX.D3DCompiler.Include, IDisposable
    {
        public ShaderIncludeHandler(IFileSystem localFileSystem, IFileSystem systemFileSystem)
        {
            this.localFileSystem = localFileSystem;
            this.systemFileSystem = systemFileSystem;
        }

        public void Close(Stream stream)
        {
            stream?.Dispose();
        }

        public Stream Open(IncludeType type, string fileName, Stream parentStream)
        {
            if (type == IncludeType.Local)
            {
                if (localFileSystem != null && localFileSystem.FileExists(fileName))
                {
                    // Files are opened read-only with FileShare.None, so another open of the same
                    // file can fail while this stream is held.
                    return localFileSystem.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                return null;
            }
            else
            {
                if (systemFileSystem != null && systemFileSystem.FileExists(fileName))
                {
                    return systemFileSystem.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                return null;
            }

        }

        private readonly IFileSystem localFileSystem;
        private readonly IFileSystem systemFileSystem;
    }
}
