/*
 * Lists and builds the graph's nodes from a type registry. TryFindBySystemName turns a registered
 * system name into node metadata, choosing by attributes on the registered type or by the
 * interface it implements, and each kind of metadata is given this lister. CreateNode later reads
 * the same registry entry, closes generic types, asks the instance provider for the node and, for
 * shader function or operator nodes, hands it its library function or its reflected method. Shader
 * library functions are found by compiling each .hlsl file in the library folder once and letting
 * each predicator pick and describe functions.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.DX11.Rendering.Library;
using SeldaVik.Core.Engine;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SharpDX.D3DCompiler;

namespace SeldaVik.App.Bootstrapper
{
    public class AppNodeLister: IGlobalNodeLister, INodeBuilder
    {
        /// <summary>
        /// Supplies node instances by id and type; it also resolves the method target of
        /// service-importing operators.
        /// </summary>
        private INodeInstanceProvider provider;
        private readonly TypeRegistry typeRegistry;
        Dictionary<string, TypeRegistry.NodeInfo> methodCallData = new Dictionary<string, TypeRegistry.NodeInfo>();
        private readonly IEnumerable<IFunctionPredicator> predicators;
        // Kept, as a function's reflection lives only as long as its library's.
        private readonly List<LibraryReflection> libraries = new List<LibraryReflection>();
        /// <summary>
        /// Null until LibraryItems is first read.
        /// </summary>
        private List<LibraryItemMetadata> libraryItems;

        public AppNodeLister(TypeRegistry typeRegistry, INodeInstanceProvider provider, IEnumerable<IFunctionPredicator> predicators)
        {
            this.provider = provider;
            this.typeRegistry = typeRegistry;
            this.predicators = predicators;
        }

        /// <summary>
        /// The functions of the shader function libraries (data folder, shaders\library\NAME.hlsl),
        /// each compiled once: every function a predicator accepts is listed under the system name
        /// that predicator gives it, with the library name, the function and the library's code
        /// as the host includes it.
        /// </summary>
        private List<LibraryItemMetadata> LibraryItems
        {
            get
            {
                // The list is assigned before any file is loaded, so if compiling or reading a
                // library throws, later reads return the items gathered so far and never retry.
                if (libraryItems == null)
                {
                    libraryItems = new List<LibraryItemMetadata>();
                    var include = new LibraryIncludeHandler() { BaseShaderPath = Path.Combine(SeldaVikContext.DataPath, "shaders", "library") };
                    foreach (var file in Directory.GetFiles(include.BaseShaderPath, "*.hlsl"))
                    {
                        var name = Path.GetFileNameWithoutExtension(file);
                        // Each file's source text is compiled with the lib_5_0 profile and
                        // reflected as a function library.
                        var library = new LibraryReflection((byte[])(ShaderBytecode)ShaderBytecode.Compile(File.ReadAllText(file), "lib_5_0"));
                        libraries.Add(library);
                        string code;
                        // The code stored on each item is the file's text as opened through the
                        // include handler by its bare file name.
                        using (var reader = new StreamReader(include.Open(IncludeType.Local, Path.GetFileName(file), null)))
                        {
                            code = reader.ReadToEnd();
                        }
                        // Every predicator sees every function, so a function that two predicators
                        // accept gives two items.
                        foreach (var predicator in predicators)
                        {
                            foreach (var function in library.FilterFunctions(predicator.Predicate))
                            {
                                // The predicator supplies the metadata, including its system name;
                                // the library fields and the builder are filled in here.
                                var item = predicator.PredicateMetadata(name, function);
                                item.LibraryName = name;
                                item.Function = function;
                                item.LibraryCode = code;
                                item.SetBuilder(this);
                                libraryItems.Add(item);
                            }
                        }
                    }
                }
                return libraryItems;
            }
        }

        public object CreateNode(Guid id, NodeInstanceCreationArguments args)
        {
            try
            {
            var type = typeRegistry.GetType(args.Metadata.SystemName);
            var info = typeRegistry.GetInfo(args.Metadata.SystemName);

            // An open generic type is closed by the registry's method type when it has one, else
            // by the caller's type arguments; for example, a definition registered with methodType
            // float becomes its float closure.
            if (type.IsGenericTypeDefinition)
            {
                if (info.methodType != (typeof(void)))
                {
                    type = type.MakeGenericType(info.methodType);
                }
                else
                {
                    type = type.MakeGenericType(args.TypeArguments);
                }
            }

            var instance = provider.GetInstance(id, type);

            // A library function node gets its function before its container is assigned.
            if (instance is IShaderFunctionNode functionNode && args.Metadata is LibraryItemMetadata item)
            {
                functionNode.AssignFunction(item.LibraryName, item.Function, item.LibraryCode);
            }

            if (instance is IMethodAssigner a)
            {
                // info.methodInfo is a method name looked up on info.methodType, so an overloaded
                // name makes GetMethod throw and an unknown name yields null.
                var method = info.methodType.GetMethod(info.methodInfo);

                // Only types marked with ServiceImporterAttribute get an instance as call target,
                // resolved with the node's id; every other method is set with a null target.
                if (info.methodType != (typeof(void)) && info.methodType.GetCustomAttribute<ServiceImporterAttribute>() != null)
                {
                    var methodtarget = provider.GetInstance(id, info.methodType);

                    a.SetMethod(methodtarget, method);
                }
                else
                {
                    a.SetMethod(null, method);
                }

            }
            
            return instance;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Any name the registry knows returns true, except a library function that no library
        /// defines; the last branch gives placeholder scene-graph metadata. Unknown names return
        /// false and null.
        /// </summary>
        public bool TryFindBySystemName(string systemname, out INodeMetadata metadata)
        {
            if (typeRegistry.Contains(systemname))
            {
                var type = typeRegistry.GetType(systemname);

                // Attributes are read without inheritance and must occur exactly once; the root
                // patch attribute is checked before the scene graph one, so a type with both is
                // treated as a root patch node.
                var att = type.GetCustomAttributes(typeof(RootPatchNodeAttribute), false);

                if (att.Length == 1)
                {
                    // No generic constraints are attached to these nodes.
                    metadata = new NodeMetadata((NodeAttribute)att[0], typeof(RootPatch), this, new IGenericConstraint[0]);

                    return true;
                }
                else
                {
                    att = type.GetCustomAttributes(typeof(SceneGraphNodeAttribute), false);

                    if (att.Length == 1)
                    {
                        var meta = new SceneGraphNodeMetadata();
                        meta.Initialize(this, (SceneGraphNodeAttribute)att[0]);
                        metadata = meta;
                        return true;
                    }
                    else if (typeof(IMethodAssigner).IsAssignableFrom(type))
                    {
                        // Operator nodes carry no node attribute: they are root patch nodes named
                        // after their system name, and CreateNode assigns their method.
                        metadata = new NodeMetadata(new MetadataAttribute(systemname, "", ""), typeof(RootPatch), this, false, systemname, "");
                        return true;
                    }
                    else if (typeof(IShaderFunctionNode).IsAssignableFrom(type))
                    {
                        // Library function nodes are listed from the shader function libraries.
                        metadata = LibraryItems.FirstOrDefault(m => m.SystemName == systemname);
                        return metadata != null;
                    }
                    else
                    {
                        //try to create node from scene graph factory
                        var att2 = new SceneGraphNodeAttribute()
                        {
                            Category = "Hello",
                            Name = "Hello",
                            SystemName = systemname
                        };

                        var meta = new SceneGraphNodeMetadata();
                        meta.Initialize(this, att2);
                        metadata = meta;
                        return true;

                    }
                }
                
            }
            else
            {
                metadata = null;
                return false;
            }
        }
    }
}
