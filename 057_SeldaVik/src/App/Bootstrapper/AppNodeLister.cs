/*
 * Builds node objects for the graph from their registered system names. The type registry maps a
 * name to a type, and the instance provider constructs it. Nodes that take a method receive one
 * described by the registry's entry for the same name.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.App.Bootstrapper
{
    public class AppNodeLister : IGlobalNodeLister, INodeBuilder
    {
        private INodeInstanceProvider provider;
        private readonly TypeRegistry typeRegistry;
        private Dictionary<string, TypeRegistry.NodeInfo> methodCallData = new Dictionary<string, TypeRegistry.NodeInfo>();

        public AppNodeLister(TypeRegistry typeRegistry, INodeInstanceProvider provider)
        {
            this.provider = provider;
            this.typeRegistry = typeRegistry;
        }

        public object CreateNode(NodeInstanceCreationArguments args)
        {
            try
            {
                var type = typeRegistry.GetType(args.Metadata.SystemName);

                // A generic definition is closed with the caller's type arguments, e.g. a
                // definition with one parameter and TypeArguments of [float] becomes its float
                // version before construction.
                if (type.IsGenericTypeDefinition)
                    type = type.MakeGenericType(args.TypeArguments);

                var node = provider.GetInstance(type);

                if (node is IMethodAssigner)
                {
                    var nodeAss = (IMethodAssigner)node;

                    var info = typeRegistry.GetInfo(args.Metadata.SystemName);

                    var method = info.methodType.GetMethod(info.methodInfo);
                    nodeAss.SetMethod(method);
                }

                return node;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
