using System;
using System.Collections.Generic;

using SeldaVik.API;

using SharpDX;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A node in a patch. Its pins are the only path the dependency walks follow.
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// The patch this node is contained in
        /// </summary>
        IPatch ParentPatch { get; }

        /// <summary>
        /// Metadata for this node.
        /// </summary>
        INodeMetadata Metadata { get; }

        /// <summary>
        /// The content of the node, e.g. a widget or some simple info.
        /// </summary>
        IContent InnerContent { get; set; }

        /// <summary>
        /// This object represents the actual instance of the INode
        /// </summary>
        INodeInstance NodeInstance { get; }

        /// <summary>
        /// Guid which uniquely identifies the model node.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Friendly name, e.g. "Uniform"
        /// This name is unique within its given patch.
        /// The user can rename it within the patch. It's mostly used internally.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Display title; unlike Name, it is not described as unique.
        /// </summary>
        string Title { get; }

        float PositionX { get; }
        float PositionY { get; }

        /// <summary>
        /// List of all Pins currently attached to this Node.
        /// </summary>
        IReadOnlyList<IPin> Pins { get; }

        /// <summary>
        /// Event which is raised when the Node changes its name
        /// </summary>
        event EventHandler Renamed;

        /// <summary>
        /// Event which is raised when the Node's Content is changed.
        /// </summary>
        event EventHandler ContentChanged;

    }
}
