/*
 * Serves an assembly's embedded resources two ways: through its own Exists, LoadStream, LoadText
 * and LoadBytes methods, and as a Zio file system. Every lookup goes through GetResourceName, so
 * both views resolve a path the same way, and the Zio overrides mostly delegate to Exists and
 * LoadStream. Only reads are supported: each operation that would create, change, move or delete
 * throws NotSupportedException, and links and watching are refused. Resource names are flat, so
 * folders exist only as shared name prefixes and file times come from the assembly file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.IO
{
    /// <summary>
    /// Reads files from the manifest resources of an assembly. A path maps to the resource named
    /// by the prefix and the path with its separators turned into dots, so "effectcache\files.json"
    /// under "SeldaVik.Player" is the resource "SeldaVik.Player.effectcache.files.json".
    /// It serves the same files as a read-only Zio file system, where "/clips.json" is the resource
    /// "SeldaVik.Player.clips.json".
    /// </summary>
    public class EmbeddedFileSystem : FileSystem, IFileSystem
    {
        /// <summary>
        /// Source of the resources and, through its Location, of RootPath and of every file time.
        /// </summary>
        private readonly Assembly assembly;
        /// <summary>
        /// Joined to every name with a dot, and cut off again (its length plus one characters) when
        /// names turn back into paths, so it must be the exact start of the resource names.
        /// </summary>
        private readonly string prefix;

        public EmbeddedFileSystem(Assembly assembly, string prefix)
        {
            this.assembly = assembly;
            this.prefix = prefix;
        }

        /// <summary>
        /// The folder of the assembly, for callers that combine a path with it to reach a file
        /// beside the executable.
        /// </summary>
        public string RootPath { get { return Path.GetDirectoryName(assembly.Location); } }

        private string GetResourceName(string path)
        {
            // Both separator kinds become dots and leading dots go, so "/a/b.txt" and "a\b.txt"
            // both give prefix + ".a.b.txt"; case is kept, and an empty path gives the prefix with
            // a trailing dot.
            return prefix + "." + path.Replace('\\', '.').Replace('/', '.').TrimStart('.');
        }

        public bool Exists(string path)
        {
            // GetManifestResourceInfo returns null for an unknown name, so this checks without
            // opening a stream.
            return assembly.GetManifestResourceInfo(GetResourceName(path)) != null;
        }

        public Stream LoadStream(string path)
        {
            // A missing resource comes back as null and is turned into FileNotFoundException
            // carrying the resource name; the caller owns the returned stream and must dispose it.
            var stream = assembly.GetManifestResourceStream(GetResourceName(path));
            if (stream == null)
                throw new FileNotFoundException("Embedded resource not found", GetResourceName(path));
            return stream;
        }

        public string LoadText(string path)
        {
            // Disposing the reader also disposes the resource stream.
            using (var reader = new StreamReader(LoadStream(path)))
                return reader.ReadToEnd();
        }

        public byte[] LoadBytes(string path)
        {
            // Both streams are disposed once the array is built.
            using (var stream = LoadStream(path))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    
        /// <summary>
        /// Builds the exception that every write operation throws.
        /// </summary>
        private Exception ReadOnly()
        {
            return new NotSupportedException("Embedded resources are read-only");
        }

        protected override bool FileExistsImpl(UPath path)
        {
            // FullName starts with '/', which GetResourceName trims away.
            return Exists(path.FullName);
        }

        protected override bool DirectoryExistsImpl(UPath path)
        {
            // The root always exists, even when no resource carries the prefix.
            if (path == UPath.Root)
                return true;
            // A folder exists when any resource name goes on past its dotted name, e.g. "/shaders"
            // exists if "SeldaVik.Player.shaders.x.fx" is embedded; a file such as "clips.json"
            // likewise makes "/clips" count as a folder.
            var start = GetResourceName(path.FullName) + ".";
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (name.StartsWith(start, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        protected override Stream OpenFileImpl(UPath path, FileMode mode, FileAccess access, FileShare share)
        {
            // Any mode other than opening an existing file, or any access other than read-only, is
            // refused; share is ignored.
            if (mode != FileMode.Open || access != FileAccess.Read)
                throw ReadOnly();
            return LoadStream(path.FullName);
        }

        protected override long GetFileLengthImpl(UPath path)
        {
            // Opens the resource only to read its Length; a missing path throws
            // FileNotFoundException from LoadStream.
            using (var stream = LoadStream(path.FullName))
                return stream.Length;
        }

        protected override FileAttributes GetAttributesImpl(UPath path)
        {
            // Anything that is not a file, even a path naming nothing, is reported as a read-only
            // directory.
            return FileExistsImpl(path) ? FileAttributes.ReadOnly : FileAttributes.Directory | FileAttributes.ReadOnly;
        }

        /// <summary>
        /// Resources carry no times; the assembly file's write time stands for all of them.
        /// </summary>
        protected override DateTime GetCreationTimeImpl(UPath path)
        {
            return File.GetLastWriteTime(assembly.Location);
        }

        protected override DateTime GetLastAccessTimeImpl(UPath path)
        {
            return File.GetLastWriteTime(assembly.Location);
        }

        protected override DateTime GetLastWriteTimeImpl(UPath path)
        {
            return File.GetLastWriteTime(assembly.Location);
        }

        /// <summary>
        /// The dotted names keep no folders, so each resource under the prefix is listed as a file
        /// at the root, named by the rest of its name.
        /// </summary>
        protected override IEnumerable<UPath> EnumeratePathsImpl(UPath path, string searchPattern, SearchOption searchOption, SearchTarget searchTarget)
        {
            // Parse takes path and searchPattern by ref and may change them, so the root check
            // below uses the values it leaves.
            var search = SearchPattern.Parse(ref path, ref searchPattern);
            // Only the root lists anything and it never lists folders, so searchOption makes no
            // difference; any other folder or a directory-only search yields nothing.
            if (path != UPath.Root || searchTarget == SearchTarget.Directory)
                yield break;
            foreach (var name in assembly.GetManifestResourceNames())
            {
                // Names without the prefix and a dot belong to other resource sets and are
                // skipped.
                if (!name.StartsWith(prefix + ".", StringComparison.Ordinal))
                    continue;
                // The rest keeps its dots, so "effectcache.files.json" is listed as the single
                // file "/effectcache.files.json", which GetResourceName maps back to the same
                // resource.
                var file = name.Substring(prefix.Length + 1);
                if (search.Match(file))
                    yield return UPath.Root / file;
            }
        }

        protected override IEnumerable<FileSystemItem> EnumerateItemsImpl(UPath path, SearchOption searchOption, SearchPredicate searchPredicate)
        {
            // Every item is listed as a file (the false given to FileSystemItem) and is kept only
            // if the predicate, when given, accepts it.
            foreach (var file in EnumeratePathsImpl(path, "*", searchOption, SearchTarget.File))
            {
                var item = new FileSystemItem(this, file, false);
                if (searchPredicate == null || searchPredicate(ref item))
                    yield return item;
            }
        }

        protected override string ConvertPathToInternalImpl(UPath path)
        {
            // Internal paths are resource names.
            return GetResourceName(path.FullName);
        }

        protected override UPath ConvertPathFromInternalImpl(string innerPath)
        {
            // innerPath must start with the prefix and a dot; a shorter string makes Substring
            // throw ArgumentOutOfRangeException.
            return UPath.Root / innerPath.Substring(prefix.Length + 1);
        }

        /// <summary>
        /// Each write operation from here on throws NotSupportedException.
        /// </summary>
        protected override void CreateDirectoryImpl(UPath path) { throw ReadOnly(); }
        protected override void MoveDirectoryImpl(UPath srcPath, UPath destPath) { throw ReadOnly(); }
        protected override void DeleteDirectoryImpl(UPath path, bool isRecursive) { throw ReadOnly(); }
        protected override void CopyFileImpl(UPath srcPath, UPath destPath, bool overwrite) { throw ReadOnly(); }
        protected override void ReplaceFileImpl(UPath srcPath, UPath destPath, UPath destBackupPath, bool ignoreMetadataErrors) { throw ReadOnly(); }
        protected override void MoveFileImpl(UPath srcPath, UPath destPath) { throw ReadOnly(); }
        protected override void DeleteFileImpl(UPath path) { throw ReadOnly(); }
        protected override void SetAttributesImpl(UPath path, FileAttributes attributes) { throw ReadOnly(); }
        protected override void SetCreationTimeImpl(UPath path, DateTime time) { throw ReadOnly(); }
        protected override void SetLastAccessTimeImpl(UPath path, DateTime time) { throw ReadOnly(); }
        protected override void SetLastWriteTimeImpl(UPath path, DateTime time) { throw ReadOnly(); }
        protected override void CreateSymbolicLinkImpl(UPath path, UPath pathToTarget) { throw ReadOnly(); }

        protected override bool TryResolveLinkTargetImpl(UPath linkPath, out UPath resolvedPath)
        {
            // No resource is ever a link.
            resolvedPath = default(UPath);
            return false;
        }

        protected override bool CanWatchImpl(UPath path)
        {
            // Nothing is watched, and WatchImpl throws if it is called anyway.
            return false;
        }

        protected override IFileSystemWatcher WatchImpl(UPath path)
        {
            throw new NotSupportedException("Embedded resources do not change");
        }
    }
}
