using System;
using System.Collections.Generic;
using Zio;

namespace SeldaVik.Core.Library
{
    /// <summary>
    /// The assets a project can load by id, and the file system their files are read from.
    /// </summary>
    public class ContentLibrary
    {
        private readonly Dictionary<Guid, ContentItem> items = new Dictionary<Guid, ContentItem>();

        public IFileSystem FileSystem { get; private set; }

        public IEnumerable<ContentItem> ContentItems => items.Values;

        public void ChangeFileSystem(IFileSystem fileSystem)
        {
            this.FileSystem = fileSystem;
        }

        /// <summary>
        /// An item with the id of one already there replaces it.
        /// </summary>
        public void AddItem(ContentItem item)
        {
            items[item.Id] = item;
        }

        public ContentItem GetItem(Guid id)
        {
            if (!items.TryGetValue(id, out var item))
                throw new KeyNotFoundException($"No content item {id} in the library");
            return item;
        }
    }
}
