/*
 * Runs the texture file nodes inside a real main graph. Each test adds nodes to the root patch,
 * sets their parameters, evaluates the graph and checks the output textures or files. Node
 * instances come from a small Autofac container that registers a shared device and context, the
 * node types and an embedded file system over the test assembly's resources. Each test gets its
 * own temp folder, created in the constructor and removed along with the container in Dispose.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Autofac;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core.Application;
using SeldaVik.Core.IO;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Nodes.RootPatch;
using SeldaVik.Nodes.SceneGraph;
using SeldaVik.Nodes.SpreadFlow.Direct3D11.Textures;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using Xunit;

namespace SeldaVik.Tests.Textures
{
    public class TextureFileTests : IDisposable
    {
        // The device and context registered as DX11Module registers them; nodes are resolved from it.
        class Provider : INodeInstanceProvider
        {
            /// <summary>
            /// Public so that Dispose can release the container and the device and context it
            /// built.
            /// </summary>
            public readonly IContainer Scope;
            public Provider()
            {
                var builder = new ContainerBuilder();
                // SingleInstance makes every node share one device, which can be resolved either
                // as RenderDevice or as DxDevice.
                builder.Register(c => new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0)).As<RenderDevice>().As<DxDevice>().SingleInstance();
                builder.RegisterType<RenderContext>().SingleInstance();
                builder.RegisterType<FolderTextureNode>();
                builder.RegisterType<ImageFolderTextureAsyncNode>();
                builder.RegisterType<WriterTextureNode>();
                builder.RegisterType<FileTextureAsyncNode>();
                // Relative paths such as textures/dot.png resolve against assembly resources under
                // the SeldaVik.Tests.app prefix.
                builder.RegisterInstance(new EmbeddedFileSystem(typeof(TextureFileTests).Assembly, "SeldaVik.Tests.app")).As<IFileSystem>();
                Scope = builder.Build();
            }
            /// <summary>
            /// The id is ignored, and every request resolves the requested type from the container.
            /// </summary>
            public object GetInstance(Guid id, Type t) => Scope.Resolve(t);
            public object GetInstance(Guid id, Type t, Type s) => Scope.Resolve(t);
        }

        readonly string folder = Path.Combine(Path.GetTempPath(), "seldavik-tex-" + Guid.NewGuid().ToString("N"));
        readonly Provider provider = new Provider();
        readonly MainGraph graph;
        readonly IInternalPatch patch;

        public TextureFileTests()
        {
            Directory.CreateDirectory(folder);
            var logger = new CompositeLogger();
            graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
            patch = (IInternalPatch)graph.RootPatch;
        }

        public void Dispose()
        {
            provider.Scope.Dispose();
            // The recursive delete removes the images and the written files the test left in its
            // folder.
            Directory.Delete(folder, true);
        }

        INode Add(Type type)
        {
            // Every added node is marked AlwaysRun, and several tests evaluate a node that has
            // nothing linked to its output.
            var attribute = new RootPatchNodeAttribute { Name = type.Name, SystemName = "test." + type.Name, AlwaysRun = true };
            var meta = new NodeMetadata(attribute, typeof(RootPatch), new AssemblyTypeNodeBuilder(provider, type));
            return patch.CreateNode(null, new NodeCreationArgs(type.Name, 0, 0), new NodeInstanceCreationArguments(meta));
        }

        static INodeParameter<T> Parameter<T>(INode node, string name)
        {
            // Reads the node instance's private container field by reflection. A missing field or
            // a missing parameter name makes the lookup throw.
            var container = (IRootNodeContainer)node.NodeInstance.GetType()
                .GetField("container", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(node.NodeInstance);
            return (INodeParameter<T>)container.Parameters.Single(p => p.Name == name);
        }

        void SaveImage(string name, Color color)
        {
            // A 2 by 2 image of one color; i % 2 and i / 2 walk the pixels (0,0), (1,0), (0,1) and
            // (1,1).
            using (var image = new Bitmap(2, 2))
            {
                for (int i = 0; i < 4; i++)
                    image.SetPixel(i % 2, i / 2, color);
                image.Save(Path.Combine(folder, name));
            }
        }

        INode FolderToWriter(string extension, string output)
        {
            var reader = Add(typeof(FolderTextureNode));
            var writer = Add(typeof(WriterTextureNode));
            // The writer's input pin is also named Output, so both lookups use that name.
            patch.AddLink(null, reader.Pins.Single(p => p.Name == "Output"), writer.Pins.Single(p => p.Name == "Output"));
            Parameter<string>(reader, "Path").Value = folder;
            Parameter<string>(reader, "Extension").Value = extension;
            Parameter<string>(writer, "Path").Value = output;
            // Only the reader is returned, and callers reach the writer as the last node added
            // through patch.Nodes.Last().
            return reader;
        }

        [Theory]
        [InlineData(PlayMode.Loop, 7, 3)]
        [InlineData(PlayMode.Repeat, 5, 1)]
        [InlineData(PlayMode.PingPong, 5, 1)]
        [InlineData(PlayMode.PingPong, 4, 2)]
        public void FolderTextureFeedsTheWriterThatSavesTheImagePickedByPlayMode(PlayMode mode, int index, int expected)
        {
            // Four distinct opaque colors, one for each of the files 0.png to 3.png.
            var colors = new[] { Color.FromArgb(255, 255, 0, 0), Color.FromArgb(255, 0, 255, 0), Color.FromArgb(255, 0, 0, 255), Color.FromArgb(255, 9, 9, 9) };
            for (int i = 0; i < colors.Length; i++)
                SaveImage(i + ".png", colors[i]);
            var output = Path.Combine(folder, "out.bmp");
            var reader = FolderToWriter("png", output);
            // Loop clamps the index, Repeat wraps it and PingPong runs it back from the last file:
            // 5 of 4 files is 1 both ways, and PingPong's 4 is 2.
            Parameter<PlayMode>(reader, "Play Mode").Value = mode;
            Parameter<int>(reader, "Frame Index").Value = index;
            graph.Evaluate();
            // The png extension filter lists exactly the four saved images, since out.bmp does not
            // exist yet.
            Assert.Equal(4, Parameter<int>(reader, "Image Count").Value);

            // Write is switched on only after a first evaluation, so the writer saves the texture
            // the reader has already picked.
            Parameter<bool>(patch.Nodes.Last(), "Write").Value = true;
            graph.Evaluate();
            // The node takes the files in the order the folder lists them (by name on Windows).
            var picked = int.Parse(Path.GetFileNameWithoutExtension(Directory.GetFiles(folder, "*.png")[expected]));
            using (var saved = new Bitmap(output))
                Assert.Equal(colors[picked].ToArgb(), saved.GetPixel(1, 1).ToArgb());
        }

        [Fact]
        public void FolderTextureRepeatStepsThroughThreeFiles()
        {
            // Repeat over three files wraps the index: 3 becomes 0 and 6 becomes 0.
            var expected = new[] { 0, 1, 2, 0, 1, 2, 0 };
            // File i is i + 1 pixels wide, so the output's width names the file picked.
            for (int i = 0; i < 3; i++)
                using (var image = new Bitmap(i + 1, 1))
                    image.Save(Path.Combine(folder, i + ".png"));
            var reader = Add(typeof(FolderTextureNode));
            Parameter<string>(reader, "Path").Value = folder;
            Parameter<string>(reader, "Extension").Value = "png";
            Parameter<PlayMode>(reader, "Play Mode").Value = PlayMode.Repeat;
            var files = Directory.GetFiles(folder, "*.png");
            // The Output pin's raw instance is the data source that holds the node's current
            // texture.
            var output = (SeldaVik.Core.IDataSource<IDxTexture2D>)reader.Pins.Single(p => p.Name == "Output").RawInstance;
            for (int index = 0; index < expected.Length; index++)
            {
                Parameter<int>(reader, "Frame Index").Value = index;
                graph.Evaluate();
                // The output width minus one gives the file number, which must match the file at
                // the expected position in the listing.
                Assert.Equal(int.Parse(Path.GetFileNameWithoutExtension(files[expected[index]])) + 1, output.Value.Width);
            }
        }

        [Fact]
        public void AsyncFolderTexturePingPongRunsBackFromTheLastImage()
        {
            // Image i is i + 1 pixels wide and 2 high (black, shown until they load, is 1 by 1);
            // the node loads them in name order.
            for (int i = 0; i < 4; i++)
                using (var image = new Bitmap(i + 1, 2))
                    image.Save(Path.Combine(folder, i + ".png"));
            var node = Add(typeof(ImageFolderTextureAsyncNode));
            ((SeldaVik.Core.IDataSink<string>)node.Pins.Single(p => p.Name == "Path").RawInstance).SetDefault(folder);
            ((SeldaVik.Core.IDataSink<PlayMode>)node.Pins.Single(p => p.Name == "Play Mode").RawInstance).SetDefault(PlayMode.PingPong);
            ((SeldaVik.Core.IDataSink<int>)node.Pins.Single(p => p.Name == "Image Index").RawInstance).SetDefault(4);
            var output = (SeldaVik.Core.IDataSource<IDxTexture2D>)node.Pins.Single(p => p.Name == "Output").RawInstance;
            // Loading happens in the background, so the graph is evaluated up to 100 times, 20 ms
            // apart, until a loaded image replaces the placeholder.
            for (int frame = 0; frame < 100 && output.Value?.Height != 2; frame++)
            {
                graph.Evaluate();
                System.Threading.Thread.Sleep(20);
            }
            // In PingPong, index 4 of four images runs back from the last one to image 2, which is
            // 3 pixels wide.
            Assert.Equal(3, output.Value.Width);
        }

        [Fact]
        public void FolderTextureReleasesItsOutputWhenDeleted()
        {
            SaveImage("a.png", Color.Red);
            var reader = Add(typeof(FolderTextureNode));
            Parameter<string>(reader, "Path").Value = folder;
            Parameter<string>(reader, "Extension").Value = "png";
            graph.Evaluate();
            var texture = ((SeldaVik.Core.IDataSource<IDxTexture2D>)reader.Pins.Single(p => p.Name == "Output").RawInstance).Value;
            patch.RemoveNode(null, reader);
            // Removing the node must dispose the texture it last produced, even though the test
            // still holds a reference to it.
            Assert.True(texture.Resource.IsDisposed);
        }

        [Fact]
        public void EmbeddedPlayerLoadsAFileTextureFromItsResourcesAtOnce()
        {
            // The graph's context runs in AppMode.Embedded, as the exported player does.
            var node = Add(typeof(FileTextureAsyncNode));
            // The relative path is served by the embedded file system registered in Provider, not
            // by the temp folder.
            Parameter<string>(node, "Path").Value = "textures/dot.png";
            graph.Evaluate();
            var description = ((FileTextureAsyncNode)node.NodeInstance).Texture.Resource.Description;
            Assert.Equal(3, description.Width);
            Assert.Equal(2, description.Height);
            // A full mip chain for a 3 by 2 image has two levels: 3x2 and 1x1.
            Assert.Equal(2, description.MipLevels);
        }

        [Fact]
        public void WriterWithAPathButNoInputWritesNothing()
        {
            var writer = Add(typeof(WriterTextureNode));
            Parameter<string>(writer, "Path").Value = Path.Combine(folder, "none.png");
            Parameter<bool>(writer, "Write").Value = true;
            // Evaluating twice gives the writer a second frame in which Write is on.
            graph.Evaluate();
            graph.Evaluate();
            // The folder must stay empty, because the writer had no texture to save.
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
