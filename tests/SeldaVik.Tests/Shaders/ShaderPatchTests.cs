/*
 * Checks how shader patch nodes derive their pins from FLG function signatures. Add registers a
 * node in a ShaderPatch with metadata whose builder takes its instance from a delegate. Each test
 * can therefore hand in a preconfigured function, group function or output node. The first test
 * links a function result into the pixel output and evaluates on a real device. The group tests
 * switch the Function enum and check that the pins are rebuilt, including an inout parameter that
 * appears as both sink and source.
 */
using System;
using System.Linq;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Nodes.DX11.Shader;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Tests.Effects;
using Xunit;

namespace SeldaVik.Tests.Shaders
{
    public class ShaderPatchTests
    {
        /// <summary>
        /// Ignores the id and types it is asked for and returns whatever Make builds, so the node
        /// builder receives the instance the test prepared.
        /// </summary>
        private sealed class Provider : INodeInstanceProvider
        {
            public Func<object> Make;
            public object GetInstance(Guid id, Type t) => Make();
            public object GetInstance(Guid id, Type t, Type s) => Make();
        }

        static Node Add(ShaderPatch patch, string name, Type type, Func<object> make)
        {
            // Each call builds fresh metadata with a test-prefixed system name and a new Provider
            // wrapped around make.
            var meta = new NodeMetadata(new RootPatchNodeAttribute { Name = name, SystemName = "test." + name }, typeof(ShaderPatch),
                new AssemblyTypeNodeBuilder(new Provider { Make = make }, type));
            return (Node)patch.CreateNode(null, new NodeCreationArgs(name, 0, 0), new NodeInstanceCreationArguments(meta));
        }

        [Fact]
        public void AFunctionNodeGetsItsPinsFromItsSignatureAndThePatchLinksItIntoAPixelShader()
        {
            ProgramDataFolder.Use();
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var logger = new CompositeLogger();
                var patch = new ShaderPatch();
                patch.Initialize(new FlareApplicationContext(logger, AppMode.Embedded));
                patch.RenderContext = new RenderContext(device);
                // A simple pixel input and output give the patch the ends it needs to link the
                // function result into a pixel shader.
                patch.inputProvider = new SimplePixelInput();
                patch.outputProvider = new SimplePixelOutput();
                // AttachAndDraw is switched off, and the test judges the outcome only through
                // IsValid.
                patch.AttachAndDraw = false;

                var library = new FlgLibrary();
                // Functions[0] below is this Tint function, with one in parameter, one out
                // parameter and a float4 result.
                library.Initialize("export float4 Tint(float4 color, out float luma) { luma = color.r; return color * 0.5; }", "tint");
                var function = Add(patch, "Tint", typeof(ShaderFunctionInstance),
                    () => new ShaderFunctionInstance { Library = library, Function = library.Functions[0] });
                var output = Add(patch, "Output", typeof(ShaderOutputNode), () => new ShaderOutputNode());

                // One sink for the input, one source for the out parameter and one for the result.
                var pins = function.Pins.OfType<DataPin>().ToList();
                Assert.Equal(new[] { "color" }, pins.Where(p => p.Direction == PinDirection.Sink).Select(p => p.Name));
                // The return value appears as a source named Output, listed after the out
                // parameter.
                Assert.Equal(new[] { "luma", "Output" }, pins.Where(p => p.Direction == PinDirection.Source).Select(p => p.Name));
                Assert.Equal(new[] { "Color" }, output.Pins.OfType<DataPin>().Select(p => p.Name));

                // Linking the float4 result to the output's Color gives the pixel shader its
                // return value, and IsValid then confirms the patch evaluated.
                patch.AddLink(this, pins.Single(p => p.Name == "Output"), output.Pins.OfType<DataPin>().Single(p => p.Name == "Color"));
                patch.Evaluate();
                Assert.True(patch.IsValid);
            }
        }

        [Fact]
        public void AGroupFunctionNodeTakesItsPinsFromTheChosenFunction()
        {
            var logger = new CompositeLogger();
            var patch = new ShaderPatch();
            patch.Initialize(new FlareApplicationContext(logger, AppMode.Embedded));
            var library = new FlgLibrary();
            library.Initialize("export float4 Tint(float4 color) { return color * 0.5; }\n"
                + "export float Scale(float value, float factor) { return value * factor; }", "group");
            // A new group node starts on the first exported function, Tint, so its only sink is
            // color.
            var node = Add(patch, "Group", typeof(ShaderGroupFunctionInstance), () => new ShaderGroupFunctionInstance { Library = library });
            Assert.Equal(new[] { "color" }, node.Pins.OfType<DataPin>().Where(p => p.Direction == PinDirection.Sink).Select(p => p.Name));

            ((IEnumParameter)node.NodeContainer.Parameters.Single(p => p.Name == "Function")).Value = 1;

            // After Function is set to 1, meaning the second export Scale, the color sink is gone
            // and the pins are Scale's two inputs and its Output result.
            Assert.Equal(new[] { "value", "factor" }, node.Pins.OfType<DataPin>().Where(p => p.Direction == PinDirection.Sink).Select(p => p.Name));
            Assert.Equal(new[] { "Output" }, node.Pins.OfType<DataPin>().Where(p => p.Direction == PinDirection.Source).Select(p => p.Name));
        }

        [Fact]
        public void AGroupFunctionNodeKeepsTheSinkAndTheSourceOfAnInoutParameter()
        {
            var logger = new CompositeLogger();
            var patch = new ShaderPatch();
            patch.Initialize(new FlareApplicationContext(logger, AppMode.Embedded));
            var library = new FlgLibrary();
            library.Initialize("export float4 Tint(float4 color) { return color * 0.5; }\n"
                + "export void Scale(inout float value, float factor) { value *= factor; }", "group");
            var node = Add(patch, "Group", typeof(ShaderGroupFunctionInstance), () => new ShaderGroupFunctionInstance { Library = library });

            ((IEnumParameter)node.NodeContainer.Parameters.Single(p => p.Name == "Function")).Value = 1;

            // Here Scale returns void and takes value as inout, so value is both a sink and a
            // source and no Output pin is made.
            Assert.Equal(new[] { "value", "factor" }, node.Pins.OfType<DataPin>().Where(p => p.Direction == PinDirection.Sink).Select(p => p.Name));
            Assert.Equal(new[] { "value" }, node.Pins.OfType<DataPin>().Where(p => p.Direction == PinDirection.Source).Select(p => p.Name));
        }
    }
}
