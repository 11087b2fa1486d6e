/*
 * Keeps a list of the assemblies loaded in the current AppDomain. The list is rebuilt in the
 * constructor and on every AssemblyLoad event, and Changed is raised after each rebuild. Entries
 * are deduplicated by full name, files whose name contains Microsoft.VisualStudio are left out,
 * and an assembly whose Location throws is skipped by the empty catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SeldaVik.Runtime.Scripting
{
    public class DefaultDotNetReferenceProvider : IDotNetReferenceProvider
    {
        private List<Assembly> assemblyList = new List<Assembly>();

        public DefaultDotNetReferenceProvider()
        {
            System.AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
            Refresh();
        }

        private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            Refresh();
        }

        private void Refresh()
        {
            List<string> fullNames = new List<string>();
            // The same list instance is cleared and refilled, so a reference obtained earlier from
            // ReferenceAssemblies sees the new contents.
            assemblyList.Clear();
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    string name = Path.GetFileName(assembly.Location);
                    var isVisualStudioAssembly = name.Contains("Microsoft.VisualStudio");
                    if (!isVisualStudioAssembly)
                    {
                        var assemblyexists = fullNames.Contains(assembly.FullName);
                        if (!assemblyexists)
                        {
                            fullNames.Add(assembly.FullName);
                            assemblyList.Add(assembly);
                        }
                    }
                }
                catch { }
            }
            if (Changed != null)
                Changed(this, new EventArgs());
        }

        public IReadOnlyList<Assembly> ReferenceAssemblies
        {
            // Returns the live list rather than a copy.
            get { return assemblyList; }
        }

        public event EventHandler Changed;
    }
}
