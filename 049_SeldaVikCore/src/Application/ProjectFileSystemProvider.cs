/*
 * Gives the project a Zio file system rooted at the project folder, rebuilding it as a
 * SubFileSystem of the physical file system whenever ProjectPath changes and telling listeners
 * through FileSystemChanged.
 */
using System;
using System.IO;
using SeldaVik.Core.Application;
using SeldaVik.Core.IO;
using Zio;
using Zio.FileSystems;
using IFileSystem = Zio.IFileSystem;

namespace SeldaVik.Core.Application
{
    public class ProjectFileSystemProvider : IProjectFileSystemProvider
    {
        private readonly Project project;
        private readonly IFileSystem physicalFileSystem;
        private IFileSystem fileSystem;
        public event EventHandler FileSystemChanged;
        public string WindowsProjectPath => project.ProjectPath;

        public ProjectFileSystemProvider(Project project,IFileSystem physicalFileSystem)
        {
            this.project = project;
            this.physicalFileSystem = physicalFileSystem;
            // The file system is built on path changes, and here as well when the path is already set.
            project.OnPathChanged += OnPathChanged;
            if (!string.IsNullOrEmpty(project.ProjectPath))
                OnPathChanged(this, EventArgs.Empty);
        }

        public string ResolvePath(string path)
        {
            // Rooted paths pass through; otherwise textures\a.png under C:\proj becomes
            // C:\proj\textures\a.png.
            if (Path.IsPathRooted(path))
                return path;

            return Path.Combine(project.ProjectPath, path);
        }

        public IFileSystem GetFileSystem()
        {
            // Null until a non-empty path has been set; each path change makes a new instance, so
            // callers refetch after FileSystemChanged.
            return fileSystem;
        }

        private void OnPathChanged(object sender, EventArgs e)
        {
            // A trailing backslash is added before converting the system path to a Zio path.
            var path = physicalFileSystem.ConvertPathFromInternal(project.ProjectPath + "\\");

            fileSystem = new SubFileSystem(physicalFileSystem, path);

            FileSystemChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
