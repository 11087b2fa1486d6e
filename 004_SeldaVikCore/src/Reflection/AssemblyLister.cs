using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SeldaVik.Core.Reflection
{
    /// <summary>
    /// Gathers the assemblies to scan for nodes and services: those loaded in the current domain
    /// and those found as dlls in a folder. Each assembly is listed once.
    /// </summary>
    public class AssemblyLister
    {
        private readonly List<Assembly> assemblies = new List<Assembly>();

        public IReadOnlyList<Assembly> Assemblies => assemblies;

        public void AddDomain()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                Add(assembly);
        }

        /// <summary>
        /// Loads every dll in the folder (and its subfolders when recursive); files that are not
        /// loadable .NET assemblies are skipped.
        /// </summary>
        public void AddFolder(string path, bool recursive)
        {
            if (!Directory.Exists(path))
                return;

            var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (var file in Directory.GetFiles(path, "*.dll", option))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                catch (FileLoadException)
                {
                    continue;
                }
                Add(assembly);
            }
        }

        private void Add(Assembly assembly)
        {
            if (!assemblies.Contains(assembly))
                assemblies.Add(assembly);
        }
    }
}
