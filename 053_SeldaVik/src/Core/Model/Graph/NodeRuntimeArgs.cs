/*
 * Immutable bundle of the runtime pieces of one node: its container, instance, parent patch and
 * instance creation arguments. The constructor throws ArgumentNullException for a null container
 * or instance, while the parent patch and creation arguments may be null.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Core.Model.Graph
{
    public class NodeRuntimeArgs
    {
        readonly INodeContainer container;
        readonly INodeInstance instance;
        readonly IPatch parent;
        readonly NodeInstanceCreationArguments creationArgs;

        public INodeContainer NodeContainer => container;

        public INodeInstance NodeInstance => instance;

        public IPatch ParentPatch => parent;

        public NodeInstanceCreationArguments CreationArgs => creationArgs;

        public NodeRuntimeArgs(INodeContainer container, INodeInstance instance, IPatch parent, NodeInstanceCreationArguments args)
        {
            if (container == null) throw new ArgumentNullException("container");

            if (instance == null) throw new ArgumentNullException("instance");

            this.container = container;
            this.instance = instance;
            this.parent = parent;
            this.creationArgs = args;
        }
    }
}
