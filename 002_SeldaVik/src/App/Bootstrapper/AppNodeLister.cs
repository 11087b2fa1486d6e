/*
 * Maps node system names in the type registry to metadata, and builds node instances from that
 * metadata. TryFindBySystemName returns metadata for registered types that carry a
 * RootPatchNodeAttribute or implement IMethodAssigner, with this object as the builder. CreateNode
 * later turns that system name into a concrete type and closes it if it is generic. It then gets
 * an instance from the provider and, for method-assigner nodes, binds the registry's method to
 * that instance.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Graph.Model.Root;

using SeldaVik.Graph.Interface;

namespace SeldaVik.App.Bootstrapper
{
    public class AppNodeLister : IGlobalNodeLister, INodeBuilder
        {

            INodeInstanceProvider provider;
            private readonly TypeRegistry typeRegistry;

            Dictionary<string, TypeRegistry.NodeInfo> methodCallData = new Dictionary<string, TypeRegistry.NodeInfo>();

            public AppNodeLister(TypeRegistry typeRegistry, INodeInstanceProvider provider)
            {
                this.provider = provider;
                this.typeRegistry = typeRegistry;
            }

            public object CreateNode(Guid uid, NodeInstanceCreationArguments args)
            {
            try
            {
                var type = typeRegistry.GetType(args.Metadata.SystemName);
                var mi = typeRegistry.GetInfo(args.Metadata.SystemName);

                // For open generic node types, the registry's methodType is used as the single
                // type argument. The caller's TypeArguments are used only when methodType is void.
                // For example, a registered Foo<> whose methodType is float becomes Foo<float>,
                // whatever the args contain.
                if (type.IsGenericTypeDefinition)
                {
                    var it = mi.methodType;

                    if (it != typeof(void))
                    { type = type.MakeGenericType(it); }
                    else
                        type = type.MakeGenericType(args.TypeArguments);
                }

                var nd = provider.GetInstance(uid, type);

                   if (nd is IMethodAssigner ma)
                {

                        // The method is looked up by name on methodType. If it is a generic method
                        // definition, it is closed with the same TypeArguments passed in by the
                        // caller.
                        var method = mi.methodType.GetMethod(mi.methodInfo);

                    if (method.IsGenericMethodDefinition)
                    {
                        method = method.MakeGenericMethod(args.TypeArguments);

                    }

                    // When methodType carries ServiceImporterAttribute, the method is invoked on
                    // an instance of that type, built by the provider under the same node uid.
                    // Otherwise the method is bound with a null target.
                    if (mi.methodType != typeof(void) && mi.methodType.GetCustomAttribute<ServiceImporterAttribute>() != null)
                    {

                        var assigner = provider.GetInstance(uid, mi.methodType);
                        ma.SetMethod(assigner, method);
                    }
                    else
                        ma.SetMethod(null, method);

                }
                return nd;


            }
            catch (Exception ex)
            {
                throw;
            }


        }

        public bool TryFindBySystemName(string systemname, out INodeMetadata metadata)
          {
            if (typeRegistry.Contains(systemname))
            {
                var t = typeRegistry.GetType(systemname);
                var attr = t.GetCustomAttributes(typeof(RootPatchNodeAttribute), false);
                // A type with exactly one RootPatchNodeAttribute gets metadata built from that
                // attribute. Any other registered type falls through to the IMethodAssigner check,
                // which builds metadata from the system name alone.
                if (attr.Length == 1)
                {
                    metadata = new NodeMetadata((RootPatchNodeAttribute)attr[0], typeof(RootPatch), this, new IGenericConstraint[0]);
                    return true;
                }
                else if (typeof(IMethodAssigner).IsAssignableFrom(t))
                {
        
                    var nodeAttr = new MetadataAttribute(systemname, "", "");
                    metadata = new NodeMetadata(nodeAttr, typeof(RootPatch) , this, false, systemname, "");
                    return true;
                }
            }
            
            metadata = null;


            return false;

        }

    }
}
