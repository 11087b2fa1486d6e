/*
 * Names one function inside a LibraryModule and, through Call, adds a call to it into a
 * FunctionLinkingGraph. ShaderNode uses this for function nodes, and AppendModule reads the
 * internal LibraryModule to gather modules for linking.
 */
using System;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public class ShaderFunction
    {
        readonly LibraryModule library;
        readonly string functionName;

      
        public string FunctionName
        {
            get { return functionName; }
        }

        public ShaderFunction(LibraryModule library, string functionName)
        {
            if (library == null)
            {
                throw new ArgumentNullException("library");
            }

            if (String.IsNullOrWhiteSpace(functionName))
            {
                throw new ArgumentException("functionName");
            }
            if (functionName == null)
            {
                throw new ArgumentNullException("functionNamespace");
            }

            this.library = library;
            this.functionName = functionName;
        }
        

        public LinkingNode Call(FunctionLinkingGraph graph)
        {
            // An empty namespace selects the overload without one. Reading library.Module here may
            // run the module factory for the first time.
            if (this.LibraryModule.Namespace.Length == 0)
                return graph.CallFunction(library.Module, functionName);
            else
                return graph.CallFunction(this.LibraryModule.Namespace, library.Module, functionName);
        }

        internal LibraryModule LibraryModule { get { return library; } }
    }
}
