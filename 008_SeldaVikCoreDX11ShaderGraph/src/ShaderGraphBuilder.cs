/*
 * Collects links between shader nodes plus resource bindings, then BuildGraph turns them into a
 * FunctionLinkingGraph. BuildGraph creates linking nodes in a fixed order: the input node, then
 * each function node the output depends on (upstream first), then the output node. It then passes
 * values along every link and gathers the distinct library modules of those function nodes. The
 * returned result owns the linking graph and is what ShaderLinker links into bytecode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Collections;
using SharpDX;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public class ShaderGraphBuilder
    {
        /// <summary>
        /// The result of BuildGraph. Disposing it releases only the linking graph, and a second
        /// Dispose does nothing.
        /// </summary>
        public class ShaderGraphConstructionResult : IDisposable
        {
            readonly FunctionLinkingGraph linkingGraph;
            readonly IReadOnlyList<LibraryModule> modules;
            readonly IReadOnlyList<LibraryModuleBinding> additionalBindings;
            private bool disposed;

            public FunctionLinkingGraph LinkingGraph { get { return this.linkingGraph; } }
            public IReadOnlyList<LibraryModule> Modules { get { return this.modules; } }
            public IReadOnlyList<LibraryModuleBinding> AdditionalBindings { get { return this.additionalBindings; } }

            public ShaderGraphConstructionResult(FunctionLinkingGraph linkingGraph, IReadOnlyList<LibraryModule> modules, IReadOnlyList<LibraryModuleBinding> libraryModuleBindings)
            {
                if (linkingGraph == null)
                {
                    throw new ArgumentNullException("linkingGraph");
                }
                if (modules == null)
                {
                    throw new ArgumentNullException("modules");
                }
                if (libraryModuleBindings == null)
                {
                    throw new ArgumentNullException("libraryModulesBindings");
                }

                this.linkingGraph = linkingGraph;
                this.modules = modules;
                // The builder's own bindings list is stored as is, so bindings appended after
                // BuildGraph also appear here.
                this.additionalBindings = libraryModuleBindings;
            }

            public void Dispose()
            {
                if (!disposed)
                {
                    linkingGraph.Dispose();
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Pairs a builder node with the linking node created for it, so each link can be resolved
        /// to linking nodes.
        /// </summary>
        private class NodeCallData
        {
            public readonly ShaderNode shaderNode;
            public readonly LinkingNode linkingNode;

            public NodeCallData(ShaderNode shaderNode, LinkingNode linkingNode)
            {
                if (shaderNode == null)
                {
                    throw new ArgumentNullException("shaderNode");
                }
                if (linkingNode == null)
                {
                    throw new ArgumentNullException("linkingNode");
                }

                this.shaderNode = shaderNode;
                this.linkingNode = linkingNode;
            }
        }

        List<ShaderLink> links = new List<ShaderLink>();
        List<LibraryModuleBinding> bindings = new List<LibraryModuleBinding>();

        readonly ShaderNode inputNode;
        readonly ShaderNode outputNode;

        public ShaderNode InputNode { get { return inputNode; } }
        public ShaderNode OutputNode { get { return outputNode; } }

        public IReadOnlyList<ShaderLink> Links { get { return links; } }

        

        public ShaderGraphBuilder(ShaderNode input, ShaderNode output)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            this.inputNode = input;
            this.outputNode = output;
        }
        

        /// <summary>
        /// Node order comes from the traversal in BuildGraph, while values are passed in the order
        /// the links were appended.
        /// </summary>
        public void AppendLink(ShaderLink link)
        {
            this.links.Add(link);
        }

        public void AppendLinks(params ShaderLink[] links)
        {
            this.links.AddRange(links);
        }
        

        public void AppendBinding(LibraryModuleBinding binding)
        {
            this.bindings.Add(binding);
        }
        

        /// <summary>
        /// A depth-first walk backwards along links: every source feeding this node is visited
        /// before the node itself is added, so a function lands after the functions it reads from.
        /// Example: with links input→A, A→B, input→B and B→output, visiting output reaches B, then
        /// A, then input twice, and adds A, then B. There is no visited set, so the links must not
        /// form a cycle, or the recursion never ends.
        /// </summary>
        private void TraverseNode(ShaderNode node, UniqueNonNullList<ShaderNode> dependencies)
        {
            for (int i = 0; i < links.Count; i++)
			{
			    if (links[i].Sink.Node == node)
                {
                    TraverseNode(links[i].Source.Node, dependencies);
                }
			}

            // Input and output nodes are walked through but never added, because BuildGraph
            // creates their linking nodes separately.
            if (node.NodeType == ShaderNodeType.Function )
            {
                dependencies.Add(node);
            }
        }

        public ShaderGraphConstructionResult BuildGraph()
        {
            FunctionLinkingGraph linkingGraph = new FunctionLinkingGraph();


            List<NodeCallData> functionCalls = new List<NodeCallData>();

            // First throws InvalidOperationException when a link names a node that got no linking
            // node, such as a function that cannot be reached backwards from the output.
            Func<ShaderNode, NodeCallData> GetFunctionCall = (ShaderNode sn) =>
                {
                    return functionCalls.Where(nc => nc.shaderNode == sn).First();
                };



            // The input node gets a linking node even when no link uses it.
            functionCalls.Add(new NodeCallData(inputNode, inputNode.CreateLinkingNode(linkingGraph)));

            var dependencies = new UniqueNonNullList<ShaderNode>();
            TraverseNode(outputNode, dependencies);

            for (int i = 0; i < dependencies.Count; i++)
            {
                var n = dependencies[i];                
                functionCalls.Add(new NodeCallData(n, n.CreateLinkingNode(linkingGraph)));
            }

            functionCalls.Add(new NodeCallData(outputNode, outputNode.CreateLinkingNode(linkingGraph)));

            for (int i = 0; i < links.Count; i++)
            {
                var lk = links[i];
                
                var sourceNode = GetFunctionCall(lk.Source.Node);
                var sinkNode = GetFunctionCall(lk.Sink.Node);

                // Both branches pass from the source value's parameter index to the sink value's
                // index; they differ only in the swizzle masks.
                if (lk.SwizzleSettings.Enabled)
                {
                    try
                    {        
                           // Source and destination swizzles are passed as given. The single-sided
                           // factories leave the other side empty.
                           linkingGraph.PassValueWithSwizzle(
                            sourceNode.linkingNode, lk.Source.ParameterIndex,
                            lk.SwizzleSettings.Source, 
                            sinkNode.linkingNode, lk.Sink.ParameterIndex,
                            lk.SwizzleSettings.Dest);                        
                    }
                    catch (SharpDXException)
                    {
                        // The graph's own error text replaces the SharpDX exception, which is not
                        // kept as the inner exception.
                        throw new InvalidOperationException(linkingGraph.LastErrorString);
                    }
                }
                else
                {
                    try
                    {                        
                        linkingGraph.PassValue(sourceNode.linkingNode, lk.Source.ParameterIndex, sinkNode.linkingNode, lk.Sink.ParameterIndex);                        
                    }
                    catch (SharpDXException)
                    {
                        throw new InvalidOperationException(linkingGraph.LastErrorString);
                    }
                }
            }

            var dependentModules = new List<LibraryModule>();

            // Modules are gathered in function-call order, each added once, and input and output
            // nodes add nothing.
            for (int i = 0; i < functionCalls.Count; i++)
            {
                functionCalls[i].shaderNode.AppendModule(dependentModules);
            }

            return new ShaderGraphConstructionResult(linkingGraph, dependentModules, bindings);
        }
    }


    /// <summary>
    /// Swizzle masks for one link. The parameterless form is disabled and makes BuildGraph use
    /// plain PassValue.
    /// </summary>
    public sealed class Swizzle
    {
        public readonly bool Enabled;
        public readonly string Source;
        public readonly string Dest;

        public Swizzle()
        {
            Enabled = false;
            Source = "";
            Dest = "";
        }

        public Swizzle(string source, string dest)
        {
            Enabled = true;
            Source = source;
            Dest = dest;
        }

        public static Swizzle SourceSwizzle(string swizzle) { return new Swizzle(swizzle, ""); }
        public static Swizzle DestinationSwizzle(string swizzle) { return new Swizzle("", swizzle); }
    }
}
