namespace SeldaVik.Core.Library
{
    /// <summary>
    /// Where an item's bytes are: inside a package, or in a file of the library's file system.
    /// </summary>
    public enum ExportType
    {
        Package,
        File
    }
}
