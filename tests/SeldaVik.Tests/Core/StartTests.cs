using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autofac;
using Newtonsoft.Json;
using SeldaVik.Build;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.DX11;
using FeralTic.DX11;
using SeldaVik.App.Bootstrapper;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Core.Input;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Player.BootStrap;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Nodes.RootPatch;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Graph.Model;
using SeldaVik.Patches.DX11;
using SeldaVik.Tests.Effects;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests.Core
{
    /// <summary>
    /// The start (parts 059 and 057): the program's composition root, registry and starter.
    /// </summary>
    public class StartTests
    {
        // The program reads DataPath from its App.config; the test runner has its own, so the
        // setting (the program's data folder, copied beside the tests) is added to the runner's
        // settings as Mono's configuration system holds them.
        static StartTests()
        {
            var unused = ConfigurationManager.AppSettings["DataPath"];
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var configuration = (Configuration)system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            configuration.AppSettings.Settings.Add("DataPath", Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "data"));
            ProgramDataFolder.Use();
        }

        // The starter composes the container, loads the embedded root.flt, makes the
        // project's window borderless and maximised and runs the frame loop until it closes.
        [Fact]
        public void StarterPlaysTheEmbeddedProjectInItsWindowUntilItCloses()
        {
            var starter = new FlareApplicationStarter("SeldaVik.Player");
            var project = (Project)typeof(FlareApplicationStarter).GetField("project", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(starter);
            var frames = 0;
            project.Context.OnEndFrame += (s, e) => frames++;
            var windowNode = (RenderWindowNode)project.MainGraph.RootPatch.FindFirstOfType<IFlareControlState>();
            Form window = null;
            Exception drawError = null;
            var shown = (FormBorderStyle.Sizable, FormWindowState.Normal);

            starter.Start(null, form =>
            {
                window = form;
                shown = (form.FormBorderStyle, form.WindowState);
                var timer = new Timer { Interval = 500 };
                // Once frames have run (a loaded machine may show the window late; 10 s at most),
                // one more of the window's own draws (its blit into the window) before closing.
                var ticks = 0;
                timer.Tick += (s, e) => { if (frames == 0 && ++ticks < 20) return; timer.Dispose(); drawError = Record.Exception(() => windowNode.Evaluate()); form.Close(); };
                timer.Start();
            });

            Assert.Equal("SeldaVik", window.Text);
            Assert.Equal((FormBorderStyle.None, FormWindowState.Maximized), shown);
            Assert.True(window.IsDisposed);
            Assert.True(project.Timeline.Player.IsPlaying);
            Assert.True(frames > 0);
            Assert.Null(drawError);
            var texture = (SeldaVik.Core.IDataSink<SeldaVik.Graphics.Direct3D11.Texture2dReadView>)windowNode.GetType().GetField("texturein", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(windowNode);
            Assert.NotNull(texture.Value);
            starter.Dispose();
        }

        // The embedded shader cache holds what build/ShaderCacheWriter writes with the program's
        // code from the program's data folder: the same entries with the same bytecode.
        [Fact]
        public void EmbeddedShaderCacheHoldsWhatTheCacheWriterWrites()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ShaderCacheWriter.Write(Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "data"), folder);
            var embedded = new EmbeddedFileSystem(typeof(EmbeddedShaderBuilder).Assembly, "SeldaVik.Player");
            var cache = new EmbeddedShaderBuilder(embedded);
            var written = JsonConvert.DeserializeObject<List<EmbeddedShaderBuilder.ShaderCacheDTO>>(File.ReadAllText(Path.Combine(folder, "files.json")));

            foreach (var e in written)
                Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "bytecode", e.CompiledEffectPath)), cache.GetByteCode(new ShaderDescriptor(e.Path, e.ShaderType, e.EntryPoint, e.Defines)).Data);
            Assert.Equal(written.Count, JsonConvert.DeserializeObject<List<EmbeddedShaderBuilder.ShaderCacheDTO>>(embedded.LoadText(@"shadercache\files.json")).Count);
            Directory.Delete(folder, true);
        }

        // A registry node made by its system name through the program's lister, which
        // knows no other name.
        [Fact]
        public void NodeListerMakesARegistryNodeByItsSystemName()
        {
            var root = new CompositionRoot();
            var lister = root.RootContainer.Resolve<IGlobalNodeLister>();

            Assert.True(lister.TryFindBySystemName("flt.dx11.sg.lookatcamera", out var metadata));
            Assert.Equal("LookAtCamera", metadata.Name);
            Assert.IsType<CameraLookAtNode>(((INodeBuilder)lister).CreateNode(Guid.NewGuid(), new NodeInstanceCreationArguments(metadata)));
            // A node taking the error panel, which the player registers beside its script editor.
            Assert.True(lister.TryFindBySystemName("flt.dx11.sg.spl.cs", out metadata));
            Assert.IsType<EvveTo.Nodes.Materials.SplineSubMaterialNode>(((INodeBuilder)lister).CreateNode(Guid.NewGuid(), new NodeInstanceCreationArguments(metadata)));

            Assert.True(lister.TryFindBySystemName("flt.library.base.string.substring.operator.root", out metadata));
            Assert.Equal(typeof(RootPatch), metadata.PatchType);
            var op = Assert.IsType<RootFunctionOperatorNode>(((INodeBuilder)lister).CreateNode(Guid.NewGuid(), new NodeInstanceCreationArguments(metadata)));
            Assert.Equal("Substring", op.MethodInfo.Name);

            Assert.False(lister.TryFindBySystemName("flt.dx11.sg.nosuchnode", out metadata));
            root.RootContainer.Dispose();
        }

        // A project's library function node gets its function from the program's function
        // libraries through the lister, its inputs from its saved state and its parameters; the
        // displace modifier it feeds compiles with it and applies its parameters on its geometry.
        [Fact]
        public void ProjectFunctionNodeGetsItsLibraryFunctionAndItsHostAppliesIt()
        {
            const string id = "0f1a0000-0000-4000-8000-0000000000";
            string Item(string n, string name, string param = "") => "{ Id: '" + id + n + "', Name: '" + name + "', SystemName: '" + name + "', Params: [" + param + "] }";
            string Link(string from, string to) => "{ NodeId1: '" + id + from + "', PinId1: 'SubObjectSource', NodeId2: '" + id + to + "', PinId2: 'SubObjectSink' }";
            var files = new MemoryFileSystem();
            files.WriteAllText("/root.flt", "{ PatchType: 'Root', Nodes: [], Groups: [], Links: [], Patches: [" + Item("02", "flt.root.dx11.scengraph") + "] }");
            files.WriteAllText("/" + id + "02.flp", "{ PatchType: 'SceneGraph', Groups: [], Patches: [], Nodes: [" +
                Item("11", "flt.dx11.sg.generator.Grid") + ", " + Item("12", "flt.dx11.sg.geometry.structuredBuffer") + ", " + Item("13", "flt.dx11.sg.csmod.displacelib") + ", " +
                Item("14", "flt.sg.dispfunctioniqNoise.iqNoiseDisplace", "{ Name: 'NoiseAmount', Value: '0.25' }") + "], Links: [" + Link("11", "12") + ", " + Link("13", "12") + ", " + Link("14", "13") + "] }");
            files.CreateDirectory("/state");
            files.WriteAllText("/state/" + id + "14.txt", "{ LibraryName: 'iqNoise', FunctionName: 'iqNoiseDisplace', Parameters: [{ VariableName: 'NoiseAmount', Name: 'NoiseAmount', DataType: 'float', DefaultValue: '1' }] }");

            var root = new CompositionRoot();
            var project = root.RootContainer.Resolve<Project>();
            project.CreatePatch();
            root.RootContainer.Resolve<ProjectLoader>().Load(files, "/root.flt");

            object Instance(string n) => ((Node)project.MainGraph.RootPatch.FindNodeRecursive(new Guid(id + n))).NodeInstance;
            var geometry = (IComputeGeometryObject)Instance("12");
            geometry.Update(null, null);
            var shader = (EffectInstance)typeof(AbstractComputeLibraryModifierNode).GetProperty("ShaderInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Instance("13"));
            Assert.Equal(0.25f, shader.Effect.GetVariableByName("NoiseAmount").AsScalar().GetFloat());
            root.RootContainer.Dispose();
        }
    }
}
