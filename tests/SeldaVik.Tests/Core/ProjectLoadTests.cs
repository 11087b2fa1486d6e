using System;
using System.IO;
using SeldaVik.Core.Application;
using SeldaVik.Core.IO;
using SeldaVik.Core.Serialization.Graph;
using Xunit;

namespace SeldaVik.Tests.Core
{
    public class ProjectLoadTests
    {
        // As FlareApplicationStarter does: the project's files are resources under "<root>.app".
        private static EmbeddedFileSystem AppFiles()
        {
            return new EmbeddedFileSystem(typeof(ProjectLoadTests).Assembly, "SeldaVik.Tests.app");
        }

        [Fact]
        public void RootPatchIsReadFromEmbeddedProjectAndVersionDefaults()
        {
            // ProjectLoader reads through Zio: the root patch, then the optional files if present.
            Zio.IFileSystem fs = AppFiles();
            Assert.False(fs.FileExists("/clips.json"));

            var dto = PatchDTO.LoadFromString(Zio.FileSystemExtensions.ReadAllText(fs, "/root.flt"));

            Assert.Equal("0.5", dto.Version);
            Assert.Equal("Root", dto.PatchType);
            var node = Assert.Single(dto.Nodes);
            Assert.Equal("flt.automaton.lfo", node.SystemName);
            Assert.True(node.Params[0].IsExposed);
            Assert.Equal(node.Id, dto.Groups[0].NodeIds[0]);
            Assert.Equal("Input", dto.Links[0].PinId2);
        }

        [Fact]
        public void PathSeparatorsMapToResourceNamesAndMissingFilesFail()
        {
            var fs = AppFiles();
            Assert.Equal("stored text", fs.LoadText("/state/abc.txt"));
            Assert.Equal(11, fs.LoadBytes("state\\abc.txt").Length);
            Assert.False(fs.Exists("/clips.json"));
            Assert.Throws<FileNotFoundException>(() => fs.LoadText("/timeline.json"));
            Assert.Throws<NotSupportedException>(() => Zio.FileSystemExtensions.WriteAllText(fs, "/root.flt", "{}"));
        }

        [Fact]
        public void ContextElapsedStartsAtZeroAndEndFrameRunsQueuedActionsFirst()
        {
            var context = new FlareApplicationContext(new CompositeLogger());
            context.Time = TimeSpan.FromSeconds(10);
            Assert.Equal(TimeSpan.Zero, context.Elapsed);
            context.Time = TimeSpan.FromSeconds(10.5);
            Assert.Equal(TimeSpan.FromSeconds(0.5), context.Elapsed);

            var order = "";
            context.RegisterEndFrameAction(() => order += "a");
            context.OnEndFrame += (s, e) => order += "e";
            context.EndFrame();
            context.EndFrame();
            // The action runs once, before the handlers of the first frame end.
            Assert.Equal("aee", order);
        }
    }
}
