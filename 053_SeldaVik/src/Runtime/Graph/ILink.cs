using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A directed connection from a source pin to a sink pin within a patch.
    /// </summary>
    public interface ILink
    {
        LinkStyle LinkStyle { get; }

        /// <summary>
        /// Reference to the source pin.
        /// </summary>
        IPin Source { get; }

        /// <summary>
        /// Reference to the sink pin.
        /// </summary>
        IPin Sink { get; }

        /// <summary>
        /// Whether the link is read-only.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Converter which is capable of converting the source pin's type in the sink pin's type.
        /// </summary>
        ITypeConverter Converter { get; }
    }
}
