/*
 * Holds node metadata as plain auto-properties with no validation, so unset strings, Tags,
 * PatchType and NodeBuilder stay null and ShowInList and AlwaysRun stay false until a subclass or
 * caller assigns them.
 */
using SeldaVik.Core.Collections;
using System;

namespace SeldaVik.Runtime.Graph
{
    public abstract class AbstractNodeMetadata : INodeMetadata
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string SystemName { get; set; }
        public string Author { get; set; }
        public string[] Tags { get; set; }
        public Type PatchType { get; set; }
        public string HeaderKey { get; set; }
        public string Help { get; set; }
        public INodeBuilder NodeBuilder { get; set; }
        public bool ShowInList { get; set; }
        public bool AlwaysRun { get; set; }
    }
}
