using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SeldaVik.Core.IO.Package
{
    /// <summary>
    /// Reads a content package: an Int32 item count, then for each item its id and content type
    /// id (16 bytes each), its compression mode and location (Int32 each), and its data as an
    /// Int32 length followed by that many bytes (all little-endian).
    /// </summary>
    public class PackageReader
    {
        private readonly List<PackageItem> items;

        private PackageReader(List<PackageItem> items)
        {
            this.items = items;
        }

        public IReadOnlyList<PackageItem> Items => items;

        public static PackageReader FromByteArray(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                int count = reader.ReadInt32();
                var items = new List<PackageItem>(count);
                for (int i = 0; i < count; i++)
                {
                    var item = new PackageItem();
                    item.Id = new Guid(reader.ReadBytes(16));
                    item.TypeId = new Guid(reader.ReadBytes(16));
                    item.CompressionMode = reader.ReadInt32();
                    item.Location = reader.ReadInt32();
                    int length = reader.ReadInt32();
                    item.Data = reader.ReadBytes(length);
                    if (item.Data.Length != length)
                        throw new EndOfStreamException($"Package item {item.Id} is cut short");
                    items.Add(item);
                }
                return new PackageReader(items);
            }
        }

        /// <summary>
        /// The data of the package's first item (a single asset's package holds one).
        /// </summary>
        public byte[] Read()
        {
            return items[0].Data;
        }

        public PackageItem FindItem(Guid id)
        {
            return items.FirstOrDefault(item => item.Id == id);
        }
    }
}
