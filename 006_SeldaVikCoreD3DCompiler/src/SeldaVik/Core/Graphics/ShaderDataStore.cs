/*
 * Holds the file system that shader sources are read from. Null is refused at construction, so
 * consumers can use FileSystem without checking it.
 */
using System;

using Zio;

namespace SeldaVik.Core.Graphics
{
    public class ShaderDataStore
    {
        private readonly IFileSystem fileSystem;

        public IFileSystem FileSystem { get => this.fileSystem; }

        public ShaderDataStore(IFileSystem fileSystem)
        {
            if(fileSystem is null)
            {
                throw new ArgumentNullException("fileSystem");
            }

            this.fileSystem = fileSystem;

        }
    }
}
