namespace SeldaVik.Core.Library
{
    /// <summary>
    /// ContentLoader reads these: Deflate data is inflated, and Package items come from the package
    /// readers.
    /// </summary>
    public class ContentItemOptions
    {
        public CompressionMode CompressionMode { get; set; }

        public ExportType ExportType { get; set; }
    }
}
