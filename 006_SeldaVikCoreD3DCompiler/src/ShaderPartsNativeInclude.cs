/*
 * Answers the D3D compiler's include requests. For system includes it first looks for a shader
 * part whose IncludeName equals the requested name and serves that part's code as UTF-8 bytes.
 * Otherwise it opens a file of that name at the root of the file system given at construction.
 * Local includes are looked up under LocalFileSystemRootPath in LocalFileSystem. A name that is
 * not found returns null. ShaderPartsIncludeHandler sets the public fields between compiles.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SeldaVik.Core.Graphics;

using SharpDX;
using SharpDX.D3DCompiler;

using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.D3DCompiler
{
    public class ShaderPartsNativeInclude : Include, ICallbackable, IDisposable
    {
        private readonly IFileSystem fileSystem;
        /// <summary>
        /// These may be unset. With no local file system, every local include returns null.
        /// </summary>
        public IFileSystem LocalFileSystem;

        public UPath LocalFileSystemRootPath;

        /// <summary>
        /// Null means there are no parts. Names are matched by exact, case-sensitive string
        /// equality, and the first match wins.
        /// </summary>
        public IReadOnlyList<IShaderPart> ShaderParts;

        public ShaderPartsNativeInclude(IFileSystem fileSystem)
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

                    if (this.ShaderParts != null)
                    {
                        for (int i = 0; i < this.ShaderParts.Count; i++)
                        {
                            if (this.ShaderParts[i].IncludeName == fileName)
                            {
                                return new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(this.ShaderParts[i].Code));
                            }
                        }
                    }

                    // The name is made absolute with a leading slash, so "common.hlsl" is looked
                    // for at "/common.hlsl".
                    if (this.fileSystem.FileExists("/" + fileName))
                    {
                        return this.fileSystem.OpenFile("/" + fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);

                    }

                    break;

                case IncludeType.Local:

                    if (LocalFileSystem != null)
                    {
                        var localPath = LocalFileSystemRootPath / fileName;

                        if (LocalFileSystem.FileExists(localPath))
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
