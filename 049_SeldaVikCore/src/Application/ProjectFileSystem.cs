/*
 * Reads files through one path rule: a path naming an existing file is used as given, and anything
 * else is joined to the project's current project path, which is read again at each call.
 */
using System.IO;
using SeldaVik.Core.IO;

namespace SeldaVik.Core.Application
{
    public class ProjectFileSystem : IFileSystem
    {
        private readonly Project project;

        public ProjectFileSystem(Project project)
        {
            this.project = project;
        }

        private string ResolvePath(string path)
        {
            // A relative path that exists from the process working directory is used as is, ahead
            // of the same path inside the project folder.
            if (File.Exists(path))
            {
                return path;
            }
            else
            {
                return Path.Combine(project.CurrentProjectPath, path);
            }
        }

        public string LoadText(string path)
        {
            return File.ReadAllText(ResolvePath(path));
        }

        public byte[] LoadBytes(string path)
        {
            return File.ReadAllBytes(ResolvePath(path));
        }

        public bool Exists(string path)
        {
            // Null returns false here, because Path.Combine would throw on a null argument.
            if (path == null) return false;
            return File.Exists(ResolvePath(path));
        }

        public string RootPath { get { return project.CurrentProjectPath; } }

        public Stream LoadStream(string path)
        {
            path = Path.Combine(ResolvePath(path));
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }
    }
}
