/*
 * Loads assemblies stored as manifest resources of the executing assembly, either raw or as
 * Deflate-compressed resources whose name ends in ".cmp". The constructor records every assembly
 * already in the AppDomain and hooks AssemblyLoad so that list stays current. It also hooks
 * AssemblyResolve so that a failed lookup falls back to the resources. LoadEmbeddedAssemblies
 * reads a one-name-per-line list resource and loads each listed file whose simple name is not
 * already loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;

namespace SeldaVik.Player.BootStrap
{
    using System.IO.Compression;

    public class EmbeddedAssemblyLoader
    {
        private String rootNamespace;
        /// <summary>
        /// Known loaded assemblies: seeded in the constructor, appended by
        /// CurrentDomain_AssemblyLoad, and searched by both loading paths.
        /// </summary>
        private List<Assembly> loadedAssemblies = new List<Assembly>();

        public EmbeddedAssemblyLoader(string rootNamespace)
        {
            this.rootNamespace = rootNamespace;

            foreach (var asmb in AppDomain.CurrentDomain.GetAssemblies())
            {
                this.loadedAssemblies.Add(asmb);
            }

            // The handlers are attached after the snapshot loop, so assemblies loaded earlier and
            // later both end up in loadedAssemblies.
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        public void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            this.loadedAssemblies.Add(args.LoadedAssembly);
        }

        /// <summary>
        /// Returns the resource bytes at path, or, if that resource is absent, inflates path +
        /// ".cmp" instead; e.g. "X.data.assemblies.Foo.dll" falls back to
        /// "X.data.assemblies.Foo.dll.cmp". Returns null when neither exists.
        /// </summary>
        private byte[] ReadAssembly(String path)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            {
                if (stream != null)
                {
                    var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }

            path += ".cmp";

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var decms = new MemoryStream())
                {
                    using (var decstr = new DeflateStream(stream, CompressionMode.Decompress))
                    {
                        decstr.CopyTo(decms);
                    }

                    return decms.ToArray();
                }
            }
        }

        public void LoadEmbeddedAssemblies(Assembly assembly)
        {
            var assemblyList = new List<string>();

            var asmHeaderStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(this.rootNamespace + ".data.assemblies.plist.dat");

            if (asmHeaderStream != null)
            {
                using (var sr2 = new StreamReader(asmHeaderStream))
                {
                    String st;
                    while ((st = sr2.ReadLine()) != null)
                    {
                        assemblyList.Add(st);
                    }
                }
            }

            foreach (var item in assemblyList)
            {
                // Matching is by simple name: "Foo.dll" becomes "Foo" and is compared with the
                // part of each FullName before the first comma, so version is ignored.
                string assemblyName = Path.GetFileNameWithoutExtension(item);

                var asmb = this.loadedAssemblies.Where((aa) => aa.FullName.Split(",".ToCharArray())[0] == assemblyName).FirstOrDefault();
                if (asmb == null)
                {
                    String fullResourcePath = this.rootNamespace + ".data.assemblies." + item;
                    Assembly.Load(ReadAssembly(fullResourcePath));
                }
            }
        }

        /// <summary>
        /// Tries, in order, an exact FullName match in loadedAssemblies, then any AppDomain
        /// assembly with the same simple name, then the embedded resource. It returns null when the
        /// resource is absent, which lets resolution fail.
        /// </summary>
        public Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = args.Name.Split(",".ToCharArray())[0];

            var assembly = this.loadedAssemblies.Where((aa) => aa.FullName == args.Name).FirstOrDefault();
            if (assembly != null)
                return assembly;

            var assemblyName = AppDomain.CurrentDomain.GetAssemblies().Where((at) => at.FullName.Split(",".ToCharArray())[0] == name).FirstOrDefault();
            if (assemblyName != null)
                return assemblyName;


            // The prefix is fixed here and is not built from rootNamespace.
            String fullResourcePath = "SeldaVik.Player.data.assemblies." + name + ".dll";
            var rawAssembly = ReadAssembly(fullResourcePath);
            if (rawAssembly == null)
                return null;

            var rAssembly = Assembly.Load(rawAssembly, null, SecurityContextSource.CurrentAppDomain);

            return rAssembly;
        }
    }
}
