using System;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
 /// Constructs non-generic type node definitions from assemblies
 /// </summary>
 public sealed class AssemblyTypeNodeBuilder : INodeBuilder
 {
     /// <summary>
     /// Retrieves instances of nodes
     /// </summary>
     private readonly INodeInstanceProvider instanceprovider;

     /// <summary>
     /// The non-generic type.
     /// </summary>
     private System.Type type;

     /// <summary>
     /// type should be a concrete, non-generic node type; it is used as given, with no closing
     /// step.
     /// </summary>
     public AssemblyTypeNodeBuilder(INodeInstanceProvider provider, System.Type type)
     {
        instanceprovider = provider;

        this.type = type;
     }

     /// <summary>
     /// Constructs an instance of a node
     /// </summary>
     /// <param name="id">Identification of the instance</param>
     /// <param name="args">The arguments to apply when constructing an instance of a node</param>
     /// <returns>The node instance</returns>
     public object CreateNode(System.Guid id, NodeInstanceCreationArguments args)
     {
        // args is ignored here, because the type has no type parameters to fill.
        return this.instanceprovider.GetInstance(id, type);
     }
 }
}
