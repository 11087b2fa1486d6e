using System;

using SharpDX;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Which type of content is the node displaying.
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// Just some node info
        /// </summary>
        Info,
        /// <summary>
        /// A user editable widget
        /// </summary>
        User
    }

    /// <summary>
    /// Interface to describe content which is displayed inside of a node.
    /// </summary>
    public interface IContent
    {
        /// <summary>
        /// Define the ContentType
        /// </summary>
        ContentType ContentType { get; }

        /// <summary>
        /// Reference to the content element. It can be a boxed value type.
        /// </summary>
        object ContentElement { get; }

        /// <summary>
        /// The bounding box of the content
        /// </summary>

        RectangleF Bounds { get; }

        /// <summary>
        /// Raised whenever the size of the bounding box changes
        /// </summary>

        event EventHandler BoundsChanged;
    }
}
