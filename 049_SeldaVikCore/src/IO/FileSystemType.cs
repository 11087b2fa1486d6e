namespace SeldaVik.Core.IO
{
    /// <summary>
    /// Names the file systems a FileSystemProvider hands out.
    /// </summary>
    public enum FileSystemType
    {
        Physical,
        Resource,
        Application,
        Shaders,
        Assets
    }
}
