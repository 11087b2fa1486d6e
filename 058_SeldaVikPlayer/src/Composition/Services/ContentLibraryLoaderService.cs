/*
 * Does all its loading in the constructor. It roots a sub file system at "/data/content/", reads
 * the JSON string array in "/files.plist" there, and opens each listed package file. Each package
 * item is added to the content library, and each package reader is handed to the content loader.
 * Every library item is then loaded and kept until Dispose releases it through the same loader.
 */
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using SeldaVik.Core.Profiling;
using SeldaVik.Core.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Player.Composition.Services
{
    [ApplicationService("Content loader")]
    public sealed class ContentLibraryLoaderService : IDisposable
    {
        private readonly IProjectFileSystemProvider fileSystemProvider;
        private readonly ContentLibrary contentLibrary;
        private readonly ContentLoader contentLoader;
        private readonly ILogger logger;

        private readonly UPath contentFolder = "/data/content/";
        private readonly UPath fileListPath = "/files.plist";

        private List<object> preloadedObjects = new List<object>();

        public ContentLibraryLoaderService(ContentLibrary contentLibrary, ContentLoader contentLoader, IProjectFileSystemProvider fileSystemProvider, ILogger logger)
        {
            this.fileSystemProvider = fileSystemProvider;
            this.contentLibrary = contentLibrary;
            this.contentLoader = contentLoader;
            this.logger = logger;

            var wHandle = new ProfileTask("Reading packages").LogBegin(logger);

            var fs = new SubFileSystem(fileSystemProvider.GetFileSystem(), contentFolder);
            // The library switches to the sub file system before the package paths are read, so
            // names in files.plist are relative to the content folder.
            contentLibrary.ChangeFileSystem(fs);

            var fileListText = fs.ReadAllText(fileListPath);
            var fileList = JsonConvert.DeserializeObject<String[]>(fileListText);
            foreach (var item in fileList)
            {
                var pr = PackageReader.FromByteArray(contentLibrary.FileSystem.ReadAllBytes(item));
                foreach (var pitem in pr.Items)
                {
                    // The casts keep the underlying numeric values of the package item's
                    // compression mode and location.
                    var ci = new ContentItem("/", "/", pitem.Id, pitem.TypeId, new ContentItemOptions()
                    {
                        CompressionMode = (CompressionMode)pitem.CompressionMode,
                        ExportType = (ExportType)pitem.Location
                    });
                    contentLibrary.AddItem(ci);
                }

                contentLoader.AddPackageReader(pr);
            }

            var aHandle = new ProfileTask("Loading assets").LogBegin(logger);

            PreloadAssets();

            aHandle.LogEnd(logger);
            wHandle.LogEnd(logger);
        }

        /// <summary>
        /// Loads every item in the library, including any added before this service ran, and keeps
        /// the results so Dispose can release them.
        /// </summary>
        public void PreloadAssets()
        {
            foreach (var itm in contentLibrary.ContentItems)
            {
                preloadedObjects.Add(this.contentLoader.Load(itm));
            }
        }

        public void Dispose()
        {
            foreach (var itm in preloadedObjects)
            {
                this.contentLoader.Release(itm);
            }
        }
    }
}
