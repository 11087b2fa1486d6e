using System;
using Zio;

namespace SeldaVik.Core.IO
{
    public static class FileSystemTimeExtensions
    {
        /// <summary>
        /// Gives the last write time of a file, or false if the file does not exist.
        /// </summary>
        public static bool TryGetLastModified(this Zio.IFileSystem fileSystem, UPath path, out DateTime date)
        {
            if (fileSystem.FileExists(path))
            {
                date = fileSystem.GetLastWriteTime(path);
                return true;
            }

            date = default(DateTime);
            return false;
        }
    }
}
