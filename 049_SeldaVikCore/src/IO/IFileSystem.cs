using System.IO;

namespace SeldaVik.Core.IO
{
    /// <summary>
    /// Read access to the files a project or the application ships with, by relative path.
    /// </summary>
    public interface IFileSystem
    {
        string RootPath { get; }

        bool Exists(string path);

        string LoadText(string path);

        byte[] LoadBytes(string path);

        Stream LoadStream(string path);
    }
}
