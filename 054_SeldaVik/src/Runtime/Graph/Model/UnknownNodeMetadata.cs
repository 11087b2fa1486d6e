/*
 * Placeholder node metadata for a node whose system name has no known metadata, as its Help text
 * says. Each descriptive field is a fixed value, while the system name and patch type passed in
 * are kept and returned.
 */
using System;
using SeldaVik.Runtime;

namespace SeldaVik.Runtime.Graph.Model
{
    public class UnknownNodeMetadata : INodeMetadata
    {
        public string Name { get { return "Unknown"; } }

        public string Category { get { return "Unknown"; } }

        public string SubCategory { get { return "Unknown"; } }

        public string SystemName { get { return systemName; } }

        public string Author { get { return "Unknown"; } }

        /// <summary>
        /// Returns a new empty array on every read.
        /// </summary>
        public string[] Tags { get { return new string[] { }; } }

        public string Help { get { return "This node system name is missing"; } }

        public Type PatchType { get { return patchType; } }

        /// <summary>
        /// No builder, so this metadata cannot create a node instance.
        /// </summary>
        public INodeBuilder NodeBuilder { get { return null; } }

        /// <summary>
        /// Keeps the placeholder out of node lists.
        /// </summary>
        public bool ShowInList { get { return false; } }

        public string HeaderKey { get { return "Error"; } }

        public bool AlwaysRun { get { return false; } }

        readonly string systemName;
        readonly Type patchType;

        public UnknownNodeMetadata(string systemName, Type patchType)
        {
            this.systemName = systemName;
            this.patchType = patchType;
        }
    }
}
