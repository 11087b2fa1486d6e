/*
 * Builds an Autofac container that holds a graphics device, the content library and loader, the
 * timeline and the asset node types, then creates a main graph whose root patch hosts the nodes
 * under test. Add builds each node through Provider, so the node's constructor dependencies come
 * from the container; Pin and Parameter reach its pins and parameters by name. Each test writes a
 * file or package, registers it under a new id, sets node parameters, evaluates the graph and
 * checks the output. xUnit makes a new instance per test, so every test gets its own container and
 * device, and Dispose releases both.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autofac;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Multimedia;
using SeldaVik.Core.States;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Custom.Assets;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Tests.Graphics;
using SharpDX;
using Un4seen.Bass;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests.Assets
{
    /// <summary>
    /// Part 025: the asset nodes load the content library's items through the content loader;
    /// audio plays over the BASS stand-in.
    /// </summary>
    public class AssetNodeTests : IDisposable
    {
        /// <summary>
        /// Resolves every requested type from the container and ignores the node id and the second
        /// type; Scope must be set before any node is added.
        /// </summary>
        class Provider : INodeInstanceProvider
        {
            public IContainer Scope;
            public object GetInstance(Guid id, Type t) => Scope.Resolve(t);
            public object GetInstance(Guid id, Type t, Type s) => Scope.Resolve(t);
        }

        readonly Provider provider = new Provider();
        readonly MainGraph graph;
        readonly IInternalPatch patch;
        /// <summary>
        /// Backs the content library, which finds items by path here; projectFiles separately backs
        /// the IFileSystem that the audio file node reads by path.
        /// </summary>
        readonly MemoryFileSystem files = new MemoryFileSystem();
        readonly SeldaVik.Tests.Effects.EffectManagerTests.MemoryFiles projectFiles = new SeldaVik.Tests.Effects.EffectManagerTests.MemoryFiles();
        readonly Direct3D11GraphicsDevice device = Direct3D11DeviceReadbackTests.CreateDevice();

        public AssetNodeTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(device);
            builder.RegisterType<NullSystemNotification>().As<ISystemNotification>();
            // Single instances, so AddFile, the package test and every node resolve the same
            // library, loader, timeline and timeline manager.
            builder.RegisterType<ContentLibrary>().SingleInstance();
            builder.RegisterType<ContentLoader>().SingleInstance();
            builder.RegisterType<Timeline>().SingleInstance();
            builder.RegisterType<TimelineManagerBase>().SingleInstance();
            // Without SingleInstance, each Add of one of these node types resolves a new instance.
            builder.RegisterType<AssetTexture2d>();
            builder.RegisterType<AudioAsset>();
            builder.RegisterType<FileAudioNodeMinim>();
            builder.RegisterInstance(projectFiles).As<SeldaVik.Core.IO.IFileSystem>();
            provider.Scope = builder.Build();
            // The library must use the in-memory files before AddFile registers items that are
            // read from them.
            provider.Scope.Resolve<ContentLibrary>().ChangeFileSystem(files);

            var logger = new CompositeLogger();
            // The lister list is empty; nodes are never looked up by name but built directly by
            // type in Add.
            graph = new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create();
            patch = (IInternalPatch)graph.RootPatch;
        }

        public void Dispose()
        {
            provider.Scope.Dispose();
            device.Dispose();
        }

        INode Add(Type type)
        {
            // Single throws unless the type carries exactly one RootPatchNodeAttribute.
            var meta = new NodeMetadata(type.GetCustomAttributes(typeof(RootPatchNodeAttribute), false).Cast<RootPatchNodeAttribute>().Single(), typeof(RootPatch), new AssemblyTypeNodeBuilder(provider, type));
            return patch.CreateNode(null, new NodeCreationArgs(type.Name, 0, 0), new NodeInstanceCreationArguments(meta));
        }

        /// <summary>
        /// Single throws when no pin or more than one pin has the name; the cast throws when the
        /// instance is not a T.
        /// </summary>
        static T Pin<T>(INode node, string name) => (T)node.Pins.Single(p => p.Name == name).RawInstance;

        static INodeParameter<T> Parameter<T>(INode node, string name) => (INodeParameter<T>)((Node)node).Parameters.Single(p => p.Name == name);

        /// <summary>
        /// The bytes are written before the item is registered, so the id never points at a missing
        /// file.
        /// </summary>
        Guid AddFile(string path, Guid typeId, byte[] data)
        {
            files.WriteAllBytes(path, data);
            var id = Guid.NewGuid();
            provider.Scope.Resolve<ContentLibrary>().AddItem(new ContentItem("/", path, id, typeId, new ContentItemOptions { ExportType = ExportType.File }));
            return id;
        }

        // A mono 16-bit WAV of a sine exactly on the given bin of a 1024-sample FFT.
        internal static byte[] Wave(int bin, double seconds)
        {
            // For 2 seconds, count is 88200 samples, so the data chunk is 176400 bytes and the
            // RIFF size is 36 + 176400.
            const int rate = 44100;
            int count = (int)(rate * seconds);
            var memory = new MemoryStream();
            var writer = new BinaryWriter(memory);
            writer.Write("RIFF".ToCharArray()); writer.Write(36 + count * 2); writer.Write("WAVE".ToCharArray());
            writer.Write("fmt ".ToCharArray()); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
            // Mono 16-bit: byte rate is rate * 2 and each block is 2 bytes.
            writer.Write(rate); writer.Write(rate * 2); writer.Write((short)2); writer.Write((short)16);
            writer.Write("data".ToCharArray()); writer.Write(count * 2);
            for (int i = 0; i < count; i++)
                writer.Write((short)(16000 * Math.Sin(2 * Math.PI * bin * i / 1024.0)));
            return memory.ToArray();
        }

        // The 2D texture asset node picks an image of the library by id and outputs it
        // as a texture of the image's size.
        [Fact]
        public void Texture2dAssetNodeLoadsTheLibraryImage()
        {
            var image = new MemoryStream();
            // The bitmap's 6 by 4 size is what the output texture is checked against.
            using (var bitmap = new Bitmap(6, 4))
                bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
            var id = AddFile("/dot.png", Texture2dContentType.ContentTypeId_Guid, image.ToArray());

            var node = Add(typeof(AssetTexture2d));
            Parameter<Guid>(node, AssetTexture2d.AssetId).Value = id;

            var texture = Pin<IDataSource<Texture2dReadView>>(node, "Output").Value;
            Assert.Equal(new Size2(6, 4), texture.Size);
            // Auto Reload loads again each frame: the same shared texture.
            graph.Evaluate();
            Assert.Same(texture, Pin<IDataSource<Texture2dReadView>>(node, "Output").Value);
        }

        // A package item stored deflated loads as its bytes; it stays shared until its last release.
        [Fact]
        public void PackagedDeflatedItemLoadsAndIsSharedUntilReleased()
        {
            var text = System.Text.Encoding.UTF8.GetBytes("packaged text");
            var deflated = new MemoryStream();
            // leaveOpen is true so that disposing the deflate stream flushes the compressed bytes
            // while deflated stays readable.
            using (var deflate = new DeflateStream(deflated, System.IO.Compression.CompressionMode.Compress, true))
                deflate.Write(text, 0, text.Length);
            var id = Guid.NewGuid();
            var package = new MemoryStream();
            var writer = new BinaryWriter(package);
            // The package is written field by field: item count, id, type id, compression,
            // location, length, then the deflated bytes.
            writer.Write(1); writer.Write(id.ToByteArray()); writer.Write(DefaultContentTypes.Text.ToByteArray());
            writer.Write((int)SeldaVik.Core.Library.CompressionMode.Deflate); writer.Write((int)ExportType.Package);
            writer.Write((int)deflated.Length); writer.Write(deflated.ToArray());

            var reader = PackageReader.FromByteArray(package.ToArray());
            var item = reader.Items.Single();
            var loader = provider.Scope.Resolve<ContentLoader>();
            loader.AddPackageReader(reader);
            // The library item copies its compression and export type from the package entry, so
            // the loader inflates the bytes and reads them from the package.
            provider.Scope.Resolve<ContentLibrary>().AddItem(new ContentItem("/", "/", item.Id, item.TypeId,
                new ContentItemOptions { CompressionMode = (SeldaVik.Core.Library.CompressionMode)item.CompressionMode, ExportType = (ExportType)item.Location }));

            var first = loader.Load<string>(id);
            Assert.Equal("packaged text", first);
            // Tracing the references: two loads hold two, the first release leaves one, the third
            // load makes two again, and the next two releases bring it to zero, so only the last
            // load builds a new string.
            Assert.Same(first, loader.Load<string>(id));
            loader.Release(first);
            Assert.Same(first, loader.Load<string>(id));
            loader.Release(first);
            loader.Release(first);
            Assert.NotSame(first, loader.Load<string>(id));
        }

        // The audio asset makes a channel of its file, which it plays while Play is on
        // (its position moves) and pauses when Play goes off (its position holds).
        [Fact]
        public void AudioAssetPlaysItsChannelWhilePlayIsOn()
        {
            var id = AddFile("/tone.wav", AudioContentType.ContentTypeId_Guid, Wave(32, 2));
            var node = Add(typeof(AudioAsset));
            Parameter<Guid>(node, "Asset Id").Value = id;
            var channel = Pin<IDataSource<AudioChannel>>(node, "Output").Value;
            Assert.NotNull(channel);
            Parameter<bool>(node, "Play").Value = true;
            graph.Evaluate();
            // The pause gives playback time to advance past position zero.
            System.Threading.Thread.Sleep(50);
            Assert.True(Bass.BASS_ChannelGetPosition(channel.Handle) > 0);
            Parameter<bool>(node, "Play").Value = false;
            graph.Evaluate();
            // The position is read right after Play goes off; if the channel still played, it
            // would have moved by the second read 50 ms later.
            long paused = Bass.BASS_ChannelGetPosition(channel.Handle);
            System.Threading.Thread.Sleep(50);
            Assert.Equal(paused, Bass.BASS_ChannelGetPosition(channel.Handle));
        }

        // The registry's audio file node (flt.automaton.bassminim.audiofile), a root patch
        // node, plays the project's file with the timeline and hands the FFT nodes the spectrum,
        // peaking at the tone's bin.
        [Fact]
        public void AudioFileNodeGivesTheSpectrumOfItsFileWhileTheTimelinePlays()
        {
            projectFiles.Files["/app/tone.wav"] = Wave(32, 2);
            var audio = Add(typeof(FileAudioNodeMinim));
            Parameter<string>(audio, "File").Value = "/app/tone.wav";

            // The player starts before the graph is evaluated, so the node's first evaluation
            // already sees the timeline playing.
            provider.Scope.Resolve<TimelineManagerBase>().Player.Play();
            graph.Evaluate();
            var spectrum = Pin<IDataSource<FFTState>>(audio, "fft").Value.Data;
            // The tone sits exactly on bin 32, so the largest magnitude is found at index 32.
            Assert.Equal(32, Array.IndexOf(spectrum, spectrum.Max()));
        }
    }
}
