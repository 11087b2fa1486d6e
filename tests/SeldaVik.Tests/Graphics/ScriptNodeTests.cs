/*
 * Compiles a small HLSL effect with the fx_5_0 profile, loads its bytecode into a TextureShader
 * node created inside a fresh root patch, and checks the node before and after the graph
 * evaluates. The Provider hands the node builder an instance made on the test's own device, so the
 * graph and the assertions below work on the same TextureShaderNode. Loading the bytecode exposes
 * the effect's variables as pins, and a texture appears only once the graph has evaluated.
 */
using System;
using System.Linq;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Nodes.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.D3DCompiler;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Part 034: a user HLSL script node takes its compiled effect and renders it each
    /// time the graph evaluates it.
    /// </summary>
    public class ScriptNodeTests
    {
        /// <summary>
        /// Answers both instance requests with whatever Make returns and ignores the id and types,
        /// so the node builder receives the instance the test built.
        /// </summary>
        private sealed class Provider : INodeInstanceProvider
        {
            public Func<object> Make;
            public object GetInstance(Guid id, Type t) => Make();
            public object GetInstance(Guid id, Type t, Type s) => Make();
        }

        [Fact]
        public void TextureShaderNodeRendersItsCompiledScriptWhenEvaluated()
        {
            const string script =
                "float gain = 2;\n" +
                "float4 VS(uint id : SV_VertexID) : SV_Position { return float4(0, 0, 0, 1); }\n" +
                "float4 PS(float4 p : SV_Position) : SV_Target { return gain; }\n" +
                "technique11 Main { pass P0 < float2 scale = float2(2, 2); string format = \"R16G16B16A16_Float\"; > { SetPixelShader(CompileShader(ps_5_0, PS())); } }\n";
            // With no entry point given, Compile builds the whole effect; Message is passed to the
            // assert so a compile failure shows the compiler's text.
            var compiled = ShaderBytecode.Compile(script, "fx_5_0");
            Assert.False(compiled.HasErrors, compiled.Message);

            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var logger = new CompositeLogger();
            var graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
            var patch = (IInternalPatch)graph.RootPatch;
            var attribute = typeof(TextureShaderNode).GetCustomAttributes(typeof(RootPatchNodeAttribute), false).Cast<RootPatchNodeAttribute>().Single();
            // The same attribute object goes into the NodeMetadata below, so the node is created
            // with AlwaysRun set to true.
            attribute.AlwaysRun = true;
            var node = patch.CreateNode(null, new NodeCreationArgs("TextureShader", 0, 0), new NodeInstanceCreationArguments(
                new NodeMetadata(attribute, typeof(RootPatch), new AssemblyTypeNodeBuilder(new Provider { Make = () => new TextureShaderNode(device) }, typeof(TextureShaderNode)))));
            var shader = (TextureShaderNode)node.NodeInstance;

            ((IBinarySerializable)shader).LoadBinaryData(compiled.Bytecode.Data);
            // The effect's "gain" variable becomes a pin as soon as the binary data is loaded,
            // while the texture stays null until evaluation.
            Assert.Contains("gain", node.Pins.Select(p => p.Name));
            Assert.Null(shader.Texture);

            // Evaluating the graph is the step that renders the node and creates its texture.
            graph.Evaluate();
            // The pass annotations halve the 256 default size and set the format.
            Assert.Equal(new Size2(128, 128), shader.Texture.Size);
            Assert.Equal(SharpDX.DXGI.Format.R16G16B16A16_Float, shader.Texture.Format);
            shader.Dispose();
            device.Dispose();
        }
    }
}
