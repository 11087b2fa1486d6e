using System;
using System.Linq;
using SeldaVik.Core.Attributes;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
 /// Constructs generic type node definitions from assemblies
 /// </summary>
 public sealed class AssemblyGenericTypeNodeBuilder : INodeBuilder
 {
     /// <summary>
     /// Retrieves instances of nodes
     /// </summary>
     private readonly INodeInstanceProvider instanceprovider;

     /// <summary>
     /// The closed generic type.
     /// </summary>
     private System.Type type;

     /// <summary>
     /// type is expected to be an open generic definition; CreateNode closes it for each instance
     /// it creates.
     /// </summary>
     public AssemblyGenericTypeNodeBuilder(INodeInstanceProvider provider, System.Type type)
     {
        instanceprovider = provider;

        // The definition is stored unchanged, so one builder can produce instances for many sets
        // of type arguments.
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
        // construct closed generic type
        var closedGeneric = type.MakeGenericType(args.TypeArguments);
        // return instance of closed generic
        return this.instanceprovider.GetInstance(id, closedGeneric);
     }
 }
}
