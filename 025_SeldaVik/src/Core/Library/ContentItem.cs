using System;

namespace SeldaVik.Core.Library
{
    /// <summary>
    /// One asset of a content library: its id, its content type, and where its bytes are (Path,
    /// in the library's file system, for a file item).
    /// </summary>
    public class ContentItem
    {
        public ContentItem(string folder, string path, Guid id, Guid typeId, ContentItemOptions options)
        {
            this.Folder = folder;
            this.Path = path;
            this.Id = id;
            this.TypeId = typeId;
            this.Options = options;
        }

        public string Folder { get; }

        public string Path { get; }

        public Guid Id { get; }

        public Guid TypeId { get; }

        public ContentItemOptions Options { get; }
    }
}
