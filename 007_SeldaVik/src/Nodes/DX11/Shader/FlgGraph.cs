/*
 * Builds a pixel shader by wiring library function calls in a Direct3D function linking graph.
 * Calls must come in order: Init creates a fresh graph, clears the library references and sets the
 * input signature from the input provider's layout. InitOutput then sets the output signature,
 * CallFunction adds call nodes and records their libraries, and PassValue and PassValueSwizzle
 * connect parameters. Build links the graph's module with every recorded library into a ps_5_0
 * "main" shader and creates a PixelShader. Failures are handled differently: CallFunction
 * rethrows, the value-passing calls and InitOutput swallow the error, and Build returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graph.Interface;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;

namespace SeldaVik.Nodes.DX11.Shader
{
    public class FlgGraph
    {
        private FunctionLinkingGraph graph;
        LinkingNode inputNode;
        LinkingNode outputNode;
        ShaderBytecode shader;
        PixelShader ps;

        readonly IShaderInput inputProvider;
        readonly IShaderOutput outputProvider;

        List<FlgLibrary> libraryReferences = new List<FlgLibrary>();

        public FlgGraph(IShaderInput inputProvider, IShaderOutput outputProvider)
        {
            this.inputProvider = inputProvider;
            this.outputProvider = outputProvider;
        }

        /// <summary>
        /// Needs Init first, because the graph is null until then.
        /// </summary>
        public LinkingNode CallFunction( FlgLibrary library, string functionname )
        {
            try
            {
                // The library is recorded before the call, so it stays linked even if the call
                // fails.
                this.RegisterReference(library);
                var result = this.graph.CallFunction(library.Library, functionname);

                return result;
            }
            catch (Exception ex)
            {
                string msg = this.graph.LastErrorString;
                throw;
            }
        }

        /// <summary>
        /// Takes index before node, but passes them to the graph in node-then-index order; a failed
        /// connection is swallowed and the edge is simply missing.
        /// </summary>
        public void PassValue(int srcidx, LinkingNode src, int dstidx, LinkingNode dst)
        {
            try
            {
                this.graph.PassValue(src, srcidx, dst, dstidx);
            }
            catch (Exception ex)
            {
                string msg = this.graph.LastErrorString;
            }
        }

        public void PassValueSwizzle(int srcIdx, LinkingNode src, int dstidx, LinkingNode dst, string swizzleSrc, string swizzleDst)
        {
            try
            {
                // Swizzles pick components on each side, so source "x" with destination "xyz"
                // copies one component into three.
                this.graph.PassValueWithSwizzle(src, srcIdx, swizzleSrc, dst, dstidx, swizzleDst);
            }
            catch (Exception ex)
            {
                string msg = this.graph.LastErrorString;
            }
        }

        public LinkingNode InputNode
        {
            get { return this.inputNode; }
            private set { this.inputNode = value; }
        }

        public LinkingNode OutputNode
        {
            get { return this.outputNode; }
            private set { this.outputNode = value; }
        }

        public ShaderBytecode Shader
        {
            get { return this.shader; }
            private set { this.shader = value; }
        }

        public PixelShader PS
        {
            get { return this.ps; }
            private set { this.ps = value; }
        }

        public IShaderInput InputProvider
        {
            get
            {
                return inputProvider;
            }
        }

        public IShaderOutput OutputProvider
        {
            get
            {
                return outputProvider;
            }
        }

        public void Init()
        {
            this.graph = new FunctionLinkingGraph();
            // The reference list is cleared with the graph, so libraries from an earlier build are
            // not linked into the new one.
            this.libraryReferences.Clear();

            this.inputNode = this.graph.SetInputSignature(this.inputProvider.Layout);
        }

        public void InitOutput()
        {
            try
            {
                this.outputNode = this.graph.SetOutputSignature(this.outputProvider.Layout);
            }
            catch (Exception ex)
            {
                string msg = this.graph.LastErrorString;
            }
        }

        public void RegisterReference(FlgLibrary library)
        {
            // FlgLibrary does not override Equals, so each library instance is linked once, and
            // two instances of the same code are both kept.
            if (!this.libraryReferences.Contains(library))
                this.libraryReferences.Add(library);
        }

        public bool Build(DxDevice device)
        {
            var module = this.graph.CreateModuleInstance();
            var linker = new Linker();
            try
            {
                for (int i = 0; i < this.libraryReferences.Count; i++)
                {
                    // Uses each library's Instance, so any constant buffer, resource or sampler
                    // bindings made on that instance are part of the link.
                    linker.UseLibrary(this.libraryReferences[i].Instance);
                }
                
                // Links entry point "main" for profile ps_5_0 with no flags.
                var shader = linker.Link(module, "main", "ps_5_0", 0);
                this.Shader = shader;
                
                this.PS = new PixelShader(device.Device, shader);

                linker.Dispose();
                module.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                // A failure in PixelShader creation leaves Shader set to the new bytecode while PS
                // keeps its earlier value.
                string msg = this.graph.LastErrorString;
                linker.Dispose();
                module.Dispose();
                return false;
            }
            finally
            {
                
            }
        }
    }
}
