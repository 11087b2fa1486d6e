using System.IO;
using Zio;

namespace SeldaVik.Core.IO
{
    /// <summary>
    /// Hands out the file systems of the application by kind: the disk, the application's own
    /// files, its shaders and its assets. Resources that nodes name by a path of their own are read
    /// from the disk.
    /// </summary>
    public class FileSystemProvider
    {
        private readonly Zio.IFileSystem physical;
        private readonly Zio.IFileSystem application;
        private readonly Zio.IFileSystem shaders;
        private readonly Zio.IFileSystem assets;

        public FileSystemProvider(Zio.IFileSystem physical, Zio.IFileSystem application, Zio.IFileSystem shaders, Zio.IFileSystem assets)
        {
            this.physical = physical;
            this.application = application;
            this.shaders = shaders;
            this.assets = assets;
        }

        public Zio.IFileSystem GetFileSystem(FileSystemType type)
        {
            switch (type)
            {
                case FileSystemType.Application:
                    return application;
                case FileSystemType.Shaders:
                    return shaders;
                case FileSystemType.Assets:
                    return assets;
                default:
                    return physical;
            }
        }

        /// <summary>
        /// A relative path found in the application's files is read from there; anything else is
        /// read from the disk. path is set relative to the file system returned.
        /// </summary>
        public Zio.IFileSystem ProjectOrRootFileSystem(string file, out UPath path)
        {
            if (!Path.IsPathRooted(file))
            {
                path = UPath.Root / file.Replace('\\', '/');
                if (application.FileExists(path))
                    return application;
            }

            path = physical.ConvertPathFromInternal(file);
            return physical;
        }
    }
}
