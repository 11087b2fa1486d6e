using System;
using System.Linq;
using SeldaVik.Core.D3DCompiler;
using SeldaVik.Core.DX11.ShaderGraph;
using SeldaVik.Core.DX11.ShaderGraph.Layouts;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.D3DCompiler;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests.D3DCompiler
{
    public class ShaderGraphTests
    {
        /// <summary>
        /// The library declares a constant buffer and two exported functions. Split has an out
        /// parameter between two inputs.
        /// </summary>
        private static LibraryModuleWithReflection CompileLibrary()
        {
            var files = new MemoryFileSystem();
            files.WriteAllText("/tint.fxl",
                "cbuffer cbLib : register(b0) { float gain = 2; };\n" +
                "export float4 Tint(float4 color, float amount) { return color * amount * gain; }\n" +
                "export void Split(float4 color, out float3 rgb, float scale) { rgb = color.rgb * scale; }\n");
            var builder = new ShaderBuilder(new ShaderDataStore(files), new ShaderIncludeHandler(files));
            // Libraries are compiled without an entry point.
            var byteCode = builder.GetByteCode(new ShaderDescriptor("/tint.fxl", ShaderByteCodeType.Library, null));
            return LibraryModuleWithReflection.FromByteCode(byteCode.Data);
        }

        [Fact]
        public void BuildsALinkingGraphThatCallsTheLibraryFunctionBetweenTheSignatures()
        {
            var library = CompileLibrary();
            var tint = ShaderFunctionDefinition.FromReflection(library, "Tint");
            var input = new ShaderNode(new PositionUVInputLayoutFactory());
            var output = new ShaderNode(new PixelShaderColor4OutputLayoutFactory());
            var graph = new ShaderGraphBuilder(input, output);
            graph.AppendLinks(
                new ShaderLink(ShaderOutputValue.Create<Vector4>(input, 0), tint.Inputs[0]),
                new ShaderLink(ShaderOutputValue.Create<Vector2>(input, 1), tint.Inputs[1], Swizzle.SourceSwizzle("x")),
                new ShaderLink(tint.Outputs[0], ShaderInputValue.Create<Vector4>(output, 0)));

            using (var result = graph.BuildGraph())
            {
                // The library is the only module the built graph has to link.
                Assert.Same(library.Library, Assert.Single(result.Modules));
                var hlsl = result.LinkingGraph.GenerateHlsl();
                Assert.Contains("n1_1 = inputTex.x;", hlsl);
                Assert.Contains("n1_ret = Tint(n1_0, n1_1);", hlsl);
                Assert.Contains("outputColor = n1_ret;", hlsl);
            }
        }

        [Fact]
        public void ReflectedFunctionKeepsParameterIndicesAndRejectsUnknownNames()
        {
            var library = CompileLibrary();
            var split = ShaderFunctionDefinition.FromReflection(library, "Split");

            // The out parameter at index 1 becomes an output, and the inputs keep their original
            // indices 0 and 2.
            Assert.Equal(new[] { 0, 2 }, split.Inputs.Select(i => i.ParameterIndex).ToArray());
            Assert.Equal(typeof(Vector3), Assert.Single(split.Outputs).Type);
            Assert.Equal(1, split.Outputs[0].ParameterIndex);
            // Asking for a function the library does not export throws instead of returning an
            // empty definition.
            Assert.Throws<InvalidOperationException>(() => ShaderFunctionDefinition.FromReflection(library, "Missing"));
        }

        [Fact]
        public void LinkToAParameterTheSignatureLacksFailsWithTheGraphsError()
        {
            var tint = ShaderFunctionDefinition.FromReflection(CompileLibrary(), "Tint");
            var input = new ShaderNode(new PositionUVInputLayoutFactory());
            var output = new ShaderNode(new PixelShaderColor4OutputLayoutFactory());
            var graph = new ShaderGraphBuilder(input, output);
            // Adding the link does not check the index. The missing parameter 3 is only reported
            // when the graph is built.
            graph.AppendLink(new ShaderLink(tint.Outputs[0], ShaderInputValue.Create<Vector4>(output, 3)));

            var error = Assert.Throws<InvalidOperationException>(() => graph.BuildGraph());
            Assert.Contains("parameter 3", error.Message);
        }
    }
}
