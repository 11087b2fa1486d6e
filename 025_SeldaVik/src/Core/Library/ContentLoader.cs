/*
 * Turns library items into usable objects, given their id. ReadData takes the bytes from the first
 * package reader that holds the item, or from the library's file system, and inflates them if they
 * are Deflate-compressed. Convert then builds the object that the item's content type calls for.
 * Each result is cached in two maps, one keyed by id and one keyed by the returned object, with a
 * reference count. Load raises the count, and Release lowers it and disposes the object at zero.
 * So each Load needs exactly one Release of the same object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Multimedia.Audio;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Custom.Assets;
using Zio;

namespace SeldaVik.Core.Library
{
    /// <summary>
    /// Loads the library's items by id into the objects their content type gives (a texture, text,
    /// bytes, audio data) and shares them: an item already loaded is handed out again and counted,
    /// and released (disposed when it is disposable) when the last holder releases it.
    /// </summary>
    public class ContentLoader
    {
        /// <summary>
        /// One cached result: the converted object and the number of Load calls not yet matched by
        /// a Release.
        /// </summary>
        private class LoadedItem
        {
            public Guid Id;
            public object Value;
            public int References;
        }

        private readonly ContentLibrary library;
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly List<PackageReader> packageReaders = new List<PackageReader>();
        private readonly Dictionary<Guid, LoadedItem> loadedById = new Dictionary<Guid, LoadedItem>();
        /// <summary>
        /// Lets Release find an entry from the returned object alone, without knowing its id.
        /// </summary>
        private readonly Dictionary<object, LoadedItem> loadedByValue = new Dictionary<object, LoadedItem>();

        public ContentLoader(ContentLibrary library, Direct3D11GraphicsDevice graphicsDevice)
        {
            this.library = library;
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Package items are read from the readers added here.
        /// </summary>
        public void AddPackageReader(PackageReader reader)
        {
            packageReaders.Add(reader);
        }

        /// <summary>
        /// An unknown id throws KeyNotFoundException from GetItem, and the cast to T happens only
        /// after the object has been loaded and counted.
        /// </summary>
        public T Load<T>(Guid id) where T : class
        {
            return (T)Load(library.GetItem(id));
        }

        public object Load(ContentItem item)
        {
            // Only the first Load of an id reads and converts the item. For example, two Loads
            // followed by one Release leave References at 1 and the object still alive.
            if (!loadedById.TryGetValue(item.Id, out var loaded))
            {
                // If reading or conversion throws, nothing is cached and no count changes.
                loaded = new LoadedItem() { Id = item.Id, Value = Convert(item.TypeId, ReadData(item)) };
                loadedById[item.Id] = loaded;
                loadedByValue[loaded.Value] = loaded;
            }
            loaded.References++;
            return loaded.Value;
        }

        public void Release(object value)
        {
            // A null value, an object this loader never handed out, or one already fully released
            // is ignored.
            if (value == null || !loadedByValue.TryGetValue(value, out var loaded))
                return;

            loaded.References--;
            // At zero, both maps drop the entry, so the next Load of that id reads and converts it
            // afresh.
            if (loaded.References == 0)
            {
                loadedById.Remove(loaded.Id);
                loadedByValue.Remove(value);
                (value as IDisposable)?.Dispose();
            }
        }

        private byte[] ReadData(ContentItem item)
        {
            byte[] data;
            // Package readers are searched in the order they were added, and the first one that
            // holds the id wins.
            if (item.Options.ExportType == ExportType.Package)
            {
                PackageItem packageItem = null;
                foreach (var reader in packageReaders)
                {
                    packageItem = reader.FindItem(item.Id);
                    if (packageItem != null)
                        break;
                }
                if (packageItem == null)
                    throw new KeyNotFoundException($"No package holds content item {item.Id}");
                data = packageItem.Data;
            }
            else
            {
                // File items are read by Path from the library's current file system, so a
                // ChangeFileSystem call affects only items not already cached.
                data = library.FileSystem.ReadAllBytes(item.Path);
            }

            // Decompression runs after either source is read, so package bytes and file bytes may
            // both be Deflate-compressed.
            if (item.Options.CompressionMode == CompressionMode.Deflate)
            {
                // The framework's CompressionMode is written out in full because the library
                // declares its own CompressionMode enum.
                using (var input = new DeflateStream(new MemoryStream(data), System.IO.Compression.CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    data = output.ToArray();
                }
            }
            return data;
        }

        /// <summary>
        /// The item is matched by its type id, and any type not listed here throws
        /// NotSupportedException.
        /// </summary>
        private unsafe object Convert(Guid typeId, byte[] data)
        {
            if (typeId == DefaultContentTypes.Binary)
                return data;
            if (typeId == DefaultContentTypes.Text)
                return Encoding.UTF8.GetString(data);
            if (typeId == AudioContentType.ContentTypeId_Guid)
                return new AudioData(data);
            if (typeId == Texture2dContentType.ContentTypeId_Guid)
                return graphicsDevice.ResourceFactory.LoadTexture2dFromMemory(data, true);
            if (typeId == Texture3dContentType.ContentTypeId_Guid)
            {
                // The byte array stays pinned only while the texture call runs.
                fixed (byte* p = data)
                {
                    return graphicsDevice.ResourceFactory.LoadTexture3dFromMemory((IntPtr)p, data.Length);
                }
            }
            throw new NotSupportedException($"No loader for content type {typeId}");
        }
    }
}
