using System.IO;
using System.Reflection;

namespace SeldaVik.Core.IO
{
    /// <summary>
    /// Reads files from the manifest resources of an assembly. A path maps to the resource named
    /// by the prefix and the path with its separators turned into dots, so "effectcache\files.json"
    /// under "SeldaVik.Player" is the resource "SeldaVik.Player.effectcache.files.json".
    /// </summary>
    public class EmbeddedFileSystem : IFileSystem
    {
        private readonly Assembly assembly;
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
            return prefix + "." + path.Replace('\\', '.').Replace('/', '.').TrimStart('.');
        }

        public bool Exists(string path)
        {
            return assembly.GetManifestResourceInfo(GetResourceName(path)) != null;
        }

        public Stream LoadStream(string path)
        {
            var stream = assembly.GetManifestResourceStream(GetResourceName(path));
            if (stream == null)
                throw new FileNotFoundException("Embedded resource not found", GetResourceName(path));
            return stream;
        }

        public string LoadText(string path)
        {
            using (var reader = new StreamReader(LoadStream(path)))
                return reader.ReadToEnd();
        }

        public byte[] LoadBytes(string path)
        {
            using (var stream = LoadStream(path))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
