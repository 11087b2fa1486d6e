using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// All required arguments to create a new instance of a node
    /// </summary>
    public class NodeInstanceCreationArguments
    {
        private readonly INodeMetadata metadata;
        private readonly System.Type[] genericTypeArgs;
        private readonly string[] creationArgs;

        /// <summary>
        /// A node's metadata information
        /// </summary>
        public INodeMetadata Metadata
        {
            get { return this.metadata; }
        }

        /// <summary>
        /// The optional type arguments for creating a real generic node which provides its own type instead of the generic object
        /// </summary>
        public System.Type[] TypeArguments
        {
            get { return this.genericTypeArgs; }
        }

        /// <summary>
        /// Optional creation arguments
        /// </summary>
        public string[] CreationArguments
        {
            get { return this.creationArgs; }
        }

        /// <summary>
        /// Creates a new instance with metadata only
        /// </summary>
        /// <param name="metadata">The node's metadata</param>
        public NodeInstanceCreationArguments(INodeMetadata metadata)
            :this(metadata, new System.Type[0], new string[0])
        {
        }

        /// <summary>
        /// Creates a new instance with metadata and typeargs
        /// </summary>
        /// <param name="metadata">The Nodes metadata</param>
        /// <param name="genericTypeArgs">The node's generic type arguments</param>
        public NodeInstanceCreationArguments(INodeMetadata metadata, params System.Type[] genericTypeArgs)
            : this(metadata, genericTypeArgs, new string[0])
        {
        }

        /// <summary>
        /// Creates a fully-configured instance containing all required arguments
        /// </summary>
        /// <param name="metadata">The nodes metadata</param>
        /// <param name="genericTypeArgs">Optional array of type arguments</param>
        /// <param name="creationArgs">Optional array of creation args which can be used to configure a node's creation process.</param>
        public NodeInstanceCreationArguments(INodeMetadata metadata, System.Type[] genericTypeArgs, string[] creationArgs)
        {
            // Only metadata is checked here. The shorter constructors pass empty arrays, but this
            // one stores whatever arrays it receives, null included, without copying them.
            if (metadata == null) throw new ArgumentNullException("metadata");
            this.metadata = metadata;
            this.genericTypeArgs = genericTypeArgs;
            this.creationArgs = creationArgs;
        }
    }
}
