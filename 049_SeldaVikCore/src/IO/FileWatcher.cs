using System;
using System.IO;

namespace SeldaVik.Core.IO
{
    /// <summary>
    /// Watches one file on disk and raises Changed each time it is written, created or renamed
    /// into place. The event comes on the watcher's own thread.
    /// </summary>
    public sealed class FileWatcher : IDisposable
    {
        private readonly FileSystemWatcher watcher;

        public event FileSystemEventHandler Changed;

        public FileWatcher(string path)
        {
            var fullPath = Path.GetFullPath(path);
            watcher = new FileSystemWatcher(Path.GetDirectoryName(fullPath), Path.GetFileName(fullPath));
            watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
            watcher.Changed += OnChanged;
            watcher.Created += OnChanged;
            watcher.Renamed += (s, a) => OnChanged(s, a);
            watcher.EnableRaisingEvents = true;
        }

        private void OnChanged(object sender, FileSystemEventArgs args)
        {
            Changed?.Invoke(this, args);
        }

        public void Dispose()
        {
            watcher.Dispose();
        }
    }
}
