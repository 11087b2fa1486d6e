/*
 * Describes a node type for listing and building. It covers display names and categories, the
 * system name, author, tags, help text, the containing patch type, the builder that creates the
 * node, and flags for list visibility and always running.
 */
using SeldaVik.API;
using System;

namespace SeldaVik.Runtime
{
    public interface INodeMetadata
    {
        string Name { get; }
        string Category { get; }
        string SubCategory { get; }

        string SystemName { get; }


        string Author { get; }

        string[] Tags { get; }

        string Help { get; }

        /// <summary>
        /// Defines the class type containing this object
        /// </summary>
        Type PatchType { get; }

        INodeBuilder NodeBuilder { get; }

        bool ShowInList { get; }

        string HeaderKey { get; }

        bool AlwaysRun { get; }
    }
}
