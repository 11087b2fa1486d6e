/*
 * Compiles HLSL effect and library source with the D3DCompiler through SharpDX, loads the result
 * on a hardware Direct3D 11 device, and checks the pins that the program's factories add to nodes
 * of a root patch. xUnit constructs the class anew for each test, so every test gets its own
 * device and patch from the constructor. Add puts a node into that patch whose instance comes from
 * a delegate the test supplies. Tests then find pins by name in node.Pins and set them with
 * SetUserValue, checking that the values reach the effect variable, the renderer's output or the
 * reflected constants.
 */
using System;
using System.Linq;
using System.Text;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.Functional;
using SeldaVik.Graphics.Direct3D11.TextureShaders;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Parts 018 and 020: user effects (fx_5_0) and shader libraries compiled by
    /// the D3DCompiler stand-in, loaded through the effect wrapper (flt.dx11 stand-in) and turned
    /// into node pins by the program's own factories, on the device as DX11Module makes it.
    /// </summary>
    public class EffectShaderTests
    {
        /// <summary>
        /// The first two tests read this effect: amount's uiname annotation names its pin "Amount"
        /// and its initializer gives the pin's starting 0.5. Technique Process has two passes, and
        /// the first one carries scale and format annotations.
        /// </summary>
        const string TextureEffect =
            "float amount < string uiname = \"Amount\"; > = 0.5;\n" +
            "float2 targetSize : TARGETSIZE;\n" +
            "Texture2D inputTexture : INITIAL;\n" +
            "float4 VS(uint id : SV_VertexID) : SV_Position { return float4(0, 0, 0, 1); }\n" +
            "float4 PS(float4 p : SV_Position) : SV_Target { return amount; }\n" +
            "technique11 Process\n{\n" +
            "    pass Half < float2 scale = float2(2, 2); string format = \"R16G16B16A16_Float\"; > { SetPixelShader(CompileShader(ps_5_0, PS())); }\n" +
            "    pass Copy { SetPixelShader(CompileShader(ps_5_0, PS())); }\n}\n";

        /// <summary>No shader sources ship with the tests: the full-screen triangle's bytecode is its path and entry point.</summary>
        private sealed class NamedByteCodeBuilder : IShaderByteCodeBuilder
        {
            /// <summary>
            /// Nothing is compiled: a descriptor with path "a.hlsl" and entry point "VS" yields the
            /// UTF-8 bytes of "a.hlsl|VS", tagged with the descriptor's shader type.
            /// </summary>
            public ShaderByteCode GetByteCode(ShaderDescriptor d)
                => new ShaderByteCode(d.ShaderType, Encoding.UTF8.GetBytes(d.Path + "|" + d.EntryPoint));

            /// <summary>
            /// The path is returned as given, with no lookup on disk.
            /// </summary>
            public string ResolveShaderPath(ShaderDescriptor d) => d.Path;
        }

        /// <summary>
        /// Both GetInstance overloads ignore the id and the types and return whatever Make
        /// produces, so Make must be set before the node is created.
        /// </summary>
        private sealed class Provider : INodeInstanceProvider
        {
            public Func<object> Make;
            public object GetInstance(Guid id, Type t) => Make();
            public object GetInstance(Guid id, Type t, Type s) => Make();
        }

        /// <summary>
        /// Only records the container the patch assigns to it, so tests can hand that container to
        /// the factories that add pins; Evaluate does nothing.
        /// </summary>
        public class ContainerNode : IRootNodeInstance
        {
            public IRootNodeContainer Container;
            public void AssignContainer(IRootNodeContainer container) { Container = container; }
            public void Evaluate() { }
        }

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IInternalPatch patch;

        public EffectShaderTests()
        {
            // Asks for a hardware driver at feature level 11_1 and falls back to 11_0; Device1
            // wraps the same native pointer.
            var d3dDevice = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport, FeatureLevel.Level_11_1, FeatureLevel.Level_11_0);
            var device = new Device1(d3dDevice.NativePointer);
            Factory factory;
            // The DXGI factory is the parent of the device's adapter; the using block releases
            // only the queried DXGI device interface.
            using (var dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>())
                factory = dxgiDevice.GetParent<Adapter>().GetParent<Factory>();
            graphicsDevice = new Direct3D11GraphicsDevice(factory, device, new NamedByteCodeBuilder(), new GraphicsDeviceConfiguration());
            var logger = new CompositeLogger();
            // The root patch comes from a main graph built in embedded mode, with a global node
            // lister given an empty array of listers.
            patch = (IInternalPatch)new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create().RootPatch;
        }

        private INode Add(Type type, Func<object> make)
        {
            // AlwaysRun is set and the system name is "test." plus the type name, e.g.
            // "test.ContainerNode".
            var attribute = new RootPatchNodeAttribute { Name = type.Name, SystemName = "test." + type.Name, AlwaysRun = true };
            var meta = new NodeMetadata(attribute, typeof(RootPatch), new AssemblyTypeNodeBuilder(new Provider { Make = make }, type));
            // The node is created at (0, 0) with no parent, and its instance comes from make
            // through Provider.
            return patch.CreateNode(null, new NodeCreationArgs(type.Name, 0, 0), new NodeInstanceCreationArguments(meta));
        }

        private static byte[] Compile(string source, string profile, string entryPoint = null)
        {
            // Without an entry point the whole source is compiled for the profile, which is how
            // fx_5_0 and lib_5_0 are used here; with one, only that function is compiled.
            var result = entryPoint == null ? ShaderBytecode.Compile(source, profile) : ShaderBytecode.Compile(source, entryPoint, profile);
            // A compile error fails the test and shows the compiler's message.
            Assert.False(result.HasErrors, result.Message);
            return result.Bytecode.Data;
        }

        [Fact]
        public void EffectVariablePinStartsAtTheDeclaredValueAndSetsTheVariable()
        {
            var node = Add(typeof(ContainerNode), () => new ContainerNode());
            var effect = EffectInstance.FromMemory(graphicsDevice, Compile(TextureEffect, "fx_5_0"));
            // Pins are added to the container node's container; the returned actions copy pin
            // values into the effect's variables.
            var actions = EffectActionFactory.ProcessStandardPinActions(graphicsDevice, ((ContainerNode)node.NodeInstance).Container, effect);

            var pin = (IDataSinkPinInstance)node.Pins.Single(p => p.Name == "Amount").RawInstance;
            Assert.Equal(0.5f, ((IDataSink<float>)pin).Value);
            pin.SetUserValue(0.25f);
            // The actions run after the pin changes, so the variable can hold 0.25 when it is
            // read.
            actions.ForEach(a => a());

            // Index 0 is amount, which TextureEffect declares first.
            Assert.True(effect.GetVariableByIndex(0).TryGetFloat(out var amount));
            Assert.Equal(0.25f, amount);
            effect.Dispose();
        }

        [Fact]
        public void DisabledTextureShaderKeepsItsLastResultOnlyWhenPreserving()
        {
            TextureShaderRenderer renderer = null;
            // The host builds the renderer through this delegate, and the lambda keeps it so the
            // test can call Apply itself; renderer stays null until the host calls the delegate.
            var node = Add(typeof(EffectBinaryHostNode), () => new EffectBinaryHostNode(graphicsDevice, (d, c, b) => renderer = new TextureShaderRenderer(d, c, b)));
            ((IBinarySerializable)node.NodeInstance).LoadBinaryData(Compile(TextureEffect, "fx_5_0"));
            renderer.Apply(graphicsDevice.GraphicsContext);
            // The result of the first, enabled Apply is kept so it can be compared by reference
            // later.
            var result = renderer.textureOutput.Value;
            Assert.NotNull(result);

            ((IDataSinkPinInstance)node.Pins.Single(p => p.Name == "Enabled").RawInstance).SetUserValue(false);
            ((IDataSinkPinInstance)node.Pins.Single(p => p.Name == "PreserveIfDisabled").RawInstance).SetUserValue(true);
            renderer.Apply(graphicsDevice.GraphicsContext);
            // With Enabled false and PreserveIfDisabled true, the output must be the same object,
            // not a new texture.
            Assert.Same(result, renderer.textureOutput.Value);

            // Without preserving, the held result is dropped and the input (none here) passes.
            ((IDataSinkPinInstance)node.Pins.Single(p => p.Name == "PreserveIfDisabled").RawInstance).SetUserValue(false);
            renderer.Apply(graphicsDevice.GraphicsContext);
            Assert.Null(renderer.textureOutput.Value);
        }

        [Fact]
        public void ShaderFunctionGetsPinsForItsConstantsButTheReservedOnes()
        {
            const string library =
                "cbuffer cbDisplace : register(b2) { float strength = 2; float3 offset; };\n" +
                "export float3 Displace(float3 p) { return p + offset * strength; }\n";
            var node = Add(typeof(ContainerNode), () => new ContainerNode());
            // Reflection is taken for the exported Displace function of the lib_5_0 bytecode.
            var reflection = ShaderReflectionBuilder.ReflectLibraryFunctionByName(Compile(library, "lib_5_0"), "Displace");

            // The third argument lists reserved names: offset is left out, so only strength
            // becomes a variable with a pin.
            var functionContainer = new ShaderFunctionContainer(((ContainerNode)node.NodeInstance).Container, reflection, new[] { "offset" });

            Assert.Equal(new[] { "strength" }, functionContainer.Variables);
            var pin = (IDataSinkPinInstance)node.Pins.Single(p => p.Name == "strength").RawInstance;
            // The pin starts at strength's cbuffer initializer, 2.
            Assert.Equal(2f, ((IDataSink<float>)pin).Value);
        }
    }
}
