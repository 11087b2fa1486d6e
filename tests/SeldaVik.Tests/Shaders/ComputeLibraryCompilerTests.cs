/*
 * Compiles an HLSL library exporting Wave for lib_5_0 and wraps it in a displace function builder.
 * The builder is exposed through a sub-object source pin on a separate node. Linking that pin to
 * the host node's sink pin makes the host's LibraryConnectionHandlers report a displacer.
 * ComputeLibraryCompiler then builds the "modifiers.compute.Field" shader for the host, and the
 * test requires that shader to compile with the library's amount variable and a
 * FIXEDDISPLACEAMOUNT semantic. ModifierHost only gets its handlers when the container assigns
 * itself, so Initialize must run before Handlers is read.
 */
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Tests.Effects;
using SharpDX.D3DCompiler;
using Xunit;

namespace SeldaVik.Tests.Shaders
{
    public class ComputeLibraryCompilerTests
    {
        // A compute modifier as the scene graph hosts one: it only gathers the library functions
        // linked into it.
        public class ModifierHost : ISceneGraphNodeInstance
        {
            /// <summary>
            /// Null until AssignContainer runs. Afterwards it tracks the libraries linked into this
            /// host's container.
            /// </summary>
            public LibraryConnectionHandlers Handlers;
            public void AssignContainer(ISceneGraphNodeContainer container) { Handlers = new LibraryConnectionHandlers(container); }
            public void Dispose() { Handlers.Dispose(); }
        }

        /// <summary>
        /// Wave takes a position, a normal and an index, and returns p.y scaled by amount, whose
        /// default is 0.5. Its constant buffer is what must reappear in the host shader.
        /// </summary>
        const string Library = @"
cbuffer cbWave { float amount = 0.5; };
export float Wave(float3 p, float3 n, uint iv) { return p.y * amount; }
";

        [Fact]
        public void AModifierHostIsCompiledWithTheDisplacerLinkedIntoIt()
        {
            ProgramDataFolder.Use();
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var context = new RenderContext(device);
                var manager = new SceneManagerAggregate(new BasicChildProcessor(), new ImmediateResourceLoader(device, context));

                var hostNode = new Node(new NodeCreationArgs("Field", 0, 0));
                var hostContainer = new SceneGraphNodeContainer(manager, device, context);
                hostContainer.Initialize(hostNode, null, typeof(ModifierHost));
                var handlers = ((ModifierHost)hostContainer.Instance).Handlers;

                // The displace function node: a library function behind a sub-object source.
                var library = new LibraryReflection((byte[])(ShaderBytecode)ShaderBytecode.Compile(Library, "lib_5_0"));
                var displacer = new DisplaceFunctionBuilder(new IOptionalHandler[0]);
                // The displace signature's predicate has to match exactly one exported function,
                // Wave, or Single throws. The "lib1" prefix names the hidden parameters, as in
                // lib1_p and lib1_iv.
                displacer.Construct("lib1", Library, library.FilterFunctions(new DisplaceFunctionSignature().Predicate).Single());
                // Called with its hidden parameters, which the host's constant buffer declares.
                Assert.Contains("float3 lib1_p;", displacer.HiddenCbufferCode);
                Assert.Contains("uint lib1_iv;", displacer.HiddenCbufferCode);
                // The host's own variable p comes first, followed by the library's hidden
                // parameters in declaration order.
                Assert.Equal("Wave(p,lib1_p,lib1_n,lib1_iv);", displacer.FunctionCall("p"));
                var functionNode = new Node(new NodeCreationArgs("Wave", 100, 0));
                var functionPins = new SceneGraphPinFactory();
                // The pin factory is bound to the function node, so BindInterface adds its source
                // pin to that node. Setting Value publishes the builder through it.
                functionPins.SetNode(functionNode);
                var source = functionPins.BindInterface<DisplaceFunctionBuilder>();
                source.Value = displacer;

                var patch = new SceneGraphPatch();
                // The link runs from the function node's data pin holding that source to the
                // host's single sub-object sink pin. HasDisplacer is checked only after the link
                // exists.
                patch.AddLink(this,
                    functionNode.Pins.OfType<DataPin>().Single(p => p.Instance == source),
                    hostNode.Pins.OfType<DataPin>().Single(p => p.Instance is SubObjectSinkPin));
                Assert.True(handlers.HasDisplacer);

                // No extra macros are passed, so only what the handlers contribute shapes the
                // shader.
                var effect = new ComputeLibraryCompiler().GetShader(hostNode, "modifiers.compute.Field", handlers, new List<SharpDX.Direct3D.ShaderMacro>());

                // On failure the compiler's error message becomes the assertion text.
                Assert.True(effect.IsCompiled, effect.ErrorMessage);
                using (var instance = new EffectInstance(device, effect))
                {
                    // The library's constant buffer is spliced into the host.
                    Assert.True(instance.Effect.GetVariableByName("amount").IsValid);
                    Assert.True(instance.Effect.GetVariableBySemantic("FIXEDDISPLACEAMOUNT").IsValid);
                }
            }
        }
    }
}
