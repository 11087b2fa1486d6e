/*
 * Sets up file access: a FileSystemProvider that combines the physical disk with an
 * embedded-resource file system, and a separate IFileSystem singleton over the same embedded
 * resources.
 */
using System.Reflection;
using Autofac;
using SeldaVik.Core.Application;
using SeldaVik.Core.IO;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Player.BootStrap.Modules
{
    public class VfsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Reads resources from this assembly under the "SeldaVik.Player" prefix.
            var embeddedFileSystem = new EmbeddedFileSystem(Assembly.GetExecutingAssembly(),
                "SeldaVik.Player");

            var physicalFileSystem = new PhysicalFileSystem();

            FileSystemProvider fileSystemProvider = new FileSystemProvider(
                    physicalFileSystem,
                    embeddedFileSystem,
                    embeddedFileSystem,
                    embeddedFileSystem
                );

            builder.RegisterInstance(fileSystemProvider);

            // This lambda builds a second EmbeddedFileSystem on first resolve, distinct from the
            // one inside the provider but reading the same assembly and prefix.
            builder.Register((ctx) =>
            {
                return new EmbeddedFileSystem(Assembly.GetExecutingAssembly(), "SeldaVik.Player");
            }).SingleInstance().As<SeldaVik.Core.IO.IFileSystem>();
        }
    }
}
