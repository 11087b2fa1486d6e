/*
 * Tests shader linking. A library of exported HLSL functions is compiled and reflected into
 * function definitions with typed inputs and outputs. A ShaderGraphBuilder wires these definitions
 * between an input signature node and an output signature node, and the generated linking HLSL is
 * checked as text. The last test drives EffectLibraryNode on a real DirectX 11 device through its
 * private connect handler and counts the pixel shaders it builds.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using SeldaVik.Core.D3DCompiler;
using SeldaVik.Core.DX11.ShaderGraph;
using SeldaVik.Core.DX11.ShaderGraph.Layouts;
using SeldaVik.Core.Graphics;
using SeldaVik.Nodes.RootPatch;
using SeldaVik.Tests.Graphics;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests.D3DCompiler
{
    public class ShaderGraphTests
    {
        /// <summary>
        /// Compiles tint.fxl as a Library, which takes no entry point, hence the null, and wraps
        /// the bytecode together with its reflection.
        /// </summary>
        private static LibraryModuleWithReflection CompileLibrary()
        {
            var files = new MemoryFileSystem();
            // Split puts an out parameter between two inputs, which gives input indices 0 and 2
            // and output index 1.
            files.WriteAllText("/tint.fxl",
                "cbuffer cbLib : register(b0) { float gain = 2; };\n" +
                "export float4 Tint(float4 color, float amount) { return color * amount * gain; }\n" +
                "export void Split(float4 color, out float3 rgb, float scale) { rgb = color.rgb * scale; }\n");
            var builder = new ShaderBuilder(new ShaderDataStore(files), new ShaderIncludeHandler(files));
            // The effect and its includes live in the same file system, so both the store and the
            // include handler read from it.
            var byteCode = builder.GetByteCode(new ShaderDescriptor("/tint.fxl", ShaderByteCodeType.Library, null));
            return LibraryModuleWithReflection.FromByteCode(byteCode.Data);
        }

        [Fact]
        public void BuildsALinkingGraphThatCallsTheLibraryFunctionBetweenTheSignatures()
        {
            var library = CompileLibrary();
            // Looks up the exported function by name in the reflected library.
            var tint = ShaderFunctionDefinition.FromReflection(library, "Tint");
            var input = new ShaderNode(new PositionUVInputLayoutFactory());
            var output = new ShaderNode(new PixelShaderColor4OutputLayoutFactory());
            var graph = new ShaderGraphBuilder(input, output);
            // Three links: the position into the color argument, the UV's x component swizzled
            // into the float amount, and Tint's return value into the output color.
            graph.AppendLinks(
                new ShaderLink(ShaderOutputValue.Create<Vector4>(input, 0), tint.Inputs[0]),
                new ShaderLink(ShaderOutputValue.Create<Vector2>(input, 1), tint.Inputs[1], Swizzle.SourceSwizzle("x")),
                new ShaderLink(tint.Outputs[0], ShaderInputValue.Create<Vector4>(output, 0)));

            using (var result = graph.BuildGraph())
            {
                // The result lists exactly one module, and it is the same library object that was
                // reflected.
                Assert.Same(library.Library, Assert.Single(result.Modules));
                var hlsl = result.LinkingGraph.GenerateHlsl();
                // In the expected text the function node is numbered 1, its arguments are n1_0 and
                // n1_1, its return value is n1_ret, and the swizzle shows as .x on inputTex.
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

            // The out parameter at position 1 is skipped among the inputs, so each input keeps its
            // position in the HLSL signature.
            Assert.Equal(new[] { 0, 2 }, split.Inputs.Select(i => i.ParameterIndex).ToArray());
            // The out float3 is reflected as Vector3.
            Assert.Equal(typeof(Vector3), Assert.Single(split.Outputs).Type);
            Assert.Equal(1, split.Outputs[0].ParameterIndex);
            // An unknown export name throws InvalidOperationException rather than returning null.
            Assert.Throws<InvalidOperationException>(() => ShaderFunctionDefinition.FromReflection(library, "Missing"));
        }

        [Fact]
        public void LinkToAParameterTheSignatureLacksFailsWithTheGraphsError()
        {
            var tint = ShaderFunctionDefinition.FromReflection(CompileLibrary(), "Tint");
            var input = new ShaderNode(new PositionUVInputLayoutFactory());
            var output = new ShaderNode(new PixelShaderColor4OutputLayoutFactory());
            var graph = new ShaderGraphBuilder(input, output);
            // The color4 output layout has no parameter 3. AppendLink accepts the link anyway, and
            // the error comes only from BuildGraph.
            graph.AppendLink(new ShaderLink(tint.Outputs[0], ShaderInputValue.Create<Vector4>(output, 3)));

            var error = Assert.Throws<InvalidOperationException>(() => graph.BuildGraph());
            Assert.Contains("parameter 3", error.Message);
        }
    

        /// <summary>
        /// Library source with fixed bytecode; its change event keeps no handlers, so it never
        /// raises anything.
        /// </summary>
        private class FunctionLibrary : IFunctionLibrarySource
        {
            public ShaderBytecode Module { get; set; }
            public event EventHandler LibraryChanged { add { } remove { } }
        }

        // The effect library node makes one effect for each function of the connected library:
        // four effects over a template of three functions.
        [Fact]
        public void EffectLibraryMakesAnEffectForEachFunctionOfTheConnectedLibrary()
        {
            var files = new MemoryFileSystem();
            files.CreateDirectory("/fx/mixmachine");
            // The node is given the same builder, so it reads this template from the in-memory
            // path. The template exports three helpers and binds a texture, a sampler and
            // cbSettings at slot 0.
            files.WriteAllText("/fx/mixmachine/EffectLinkGraph.fx",
                "Texture2D inputTexture : register(t0);\n" +
                "SamplerState linearSampler : register(s0);\n" +
                "cbuffer cbSettings : register(b0) { float strength; float amount; };\n" +
                "export float GetEffectStrength() { return strength; }\n" +
                "export float4 FetchTexture(float4 p) { return inputTexture.Load(int3(p.xy, 0)); }\n" +
                "export float4 ApplyAmount(float4 effect, float4 original) { return lerp(original, effect, amount); }\n");
            // Four exported functions, one effect expected for each.
            files.WriteAllText("/effects.fxl",
                "export float4 Invert(float4 c) { return 1 - c; }\n" +
                "export float4 Gain(float4 c, float s) { return c * s; }\n" +
                "export float4 Red(float4 c) { return float4(c.r, 0, 0, c.a); }\n" +
                "export float4 Gray(float4 c) { return dot(c.rgb, 0.333).xxxx; }\n");
            var builder = new ShaderBuilder(new ShaderDataStore(files), new ShaderIncludeHandler(files));
            // Wraps the library's raw bytecode in SharpDX's ShaderBytecode, which is the type the
            // source exposes.
            var library = new FunctionLibrary { Module = new ShaderBytecode(builder.GetByteCode(new ShaderDescriptor("/effects.fxl", ShaderByteCodeType.Library, null)).Data) };

            using (var device = new FeralTic.DX11.RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new FeralTic.DX11.RenderContext(device))
            {
                var node = new EffectLibraryNode(Direct3D11DeviceReadbackTests.CreateDevice(), device, context, builder);
                // Invokes the private connect handler through reflection, with the library, just
                // as a pin connection would.
                typeof(EffectLibraryNode).GetMethod("LibrarySourcePin_OnConnect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(node, new object[] { library });

                // Reads the private pixelShaders list; a count of 4 means one shader per exported
                // library function.
                Assert.Equal(4, ((IList)typeof(EffectLibraryNode).GetField("pixelShaders", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(node)).Count);
            }
        }
    }
}
