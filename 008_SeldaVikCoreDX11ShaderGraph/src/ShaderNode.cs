/*
 * A node of the shader graph that is one of three kinds: an input signature, an output signature
 * or a function call, fixed by the constructor that built it. ShaderGraphBuilder asks each node
 * for its linking node and, for function nodes, for the library module to link against.
 */
using System;
using System.Collections.Generic;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public sealed class ShaderNode
    {
        readonly ShaderNodeType nodeType;

        readonly IShaderInputLayoutFactory inputLayoutFactory;
        readonly IShaderOutputLayoutFactory outputLayoutFactory;
        readonly ShaderFunction function;


        public ShaderNode(IShaderInputLayoutFactory inputLayoutFactory)
        {
            if (inputLayoutFactory == null)
            {
                throw new ArgumentNullException("inputLayoutFactory");
            }

            this.nodeType = ShaderNodeType.Input;
            this.inputLayoutFactory = inputLayoutFactory;
        }

        public ShaderNode(IShaderOutputLayoutFactory outputLayoutFactory)
        {
            if (outputLayoutFactory == null)
            {
                throw new ArgumentNullException("outputLayoutFactory");
            }

            this.nodeType = ShaderNodeType.Output;
            this.outputLayoutFactory = outputLayoutFactory;
        }

        public ShaderNode(ShaderFunction function)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            this.nodeType = ShaderNodeType.Function;
            this.function = function;
        }        

        /// <summary>
        /// Input and output nodes set the graph's input or output signature from their layout
        /// factory's parameters, and function nodes add a call through ShaderFunction.Call. The
        /// throw is reached only for a node type outside these three.
        /// </summary>
        public LinkingNode CreateLinkingNode(FunctionLinkingGraph linkingGraph)
        {
            switch (nodeType)
            {
                case ShaderNodeType.Input:
                    return linkingGraph.SetInputSignature(inputLayoutFactory.Parameters);
                case ShaderNodeType.Output:
                    return linkingGraph.SetOutputSignature(outputLayoutFactory.Parameters);
                case ShaderNodeType.Function:
                    return function.Call(linkingGraph);
            }
            throw new InvalidOperationException("Invalid Node Type");
        }

        internal void AppendModule(List<LibraryModule> modules)
        {
            if (nodeType == ShaderNodeType.Function)
            {
                LibraryModule module = function.LibraryModule;
                // Contains compares LibraryModule objects by reference, since that class does not
                // override equality, so two namespaced copies of one library count as two modules.
                if (!modules.Contains(module))
                {
                    modules.Add(module);
                }
            }
        }
        
        public ShaderNodeType NodeType { get { return nodeType; } }
    }
}
