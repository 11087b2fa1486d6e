/*
 * Creates a node object for a given id from creation arguments and returns it as an untyped
 * object.
 */
using SeldaVik.API;
using System;

namespace SeldaVik.Runtime
{
    public interface INodeBuilder
    {
        object CreateNode(Guid id, NodeInstanceCreationArguments args);
    }
}
