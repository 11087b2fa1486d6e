using Zio;

namespace SeldaVik.Library.Base
{
    /// <summary>
    /// The file system the splash screen's image is read from.
    /// </summary>
    public class SplashFileSystem
    {
        public readonly IFileSystem fileSystem;

        public SplashFileSystem(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }
    }
}
