using System;

namespace SeldaVik.Core.IO.Package
{
    /// <summary>
    /// One item of a package: its id and content type, how and where its bytes are stored, and
    /// the bytes.
    /// </summary>
    public class PackageItem
    {
        public Guid Id { get; set; }

        public Guid TypeId { get; set; }

        public int CompressionMode { get; set; }

        public int Location { get; set; }

        public byte[] Data { get; set; }
    }
}
