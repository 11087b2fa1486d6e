using System;

namespace SeldaVik.Core.IO
{
    /// <summary>
    /// Gives the file system rooted at the current project folder, which changes with the project
    /// path.
    /// </summary>
    public interface IProjectFileSystemProvider
    {
        event EventHandler FileSystemChanged;

        Zio.IFileSystem GetFileSystem();
    }
}
