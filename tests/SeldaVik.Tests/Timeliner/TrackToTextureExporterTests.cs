/*
 * Bakes float tracks into one-dimensional textures with TrackToTextureExporter and reads the
 * texels back through a CPU-readable staging copy. TimelineTrack creates a "test.source" node in
 * the project's root patch and registers a float track on its Value parameter, keyed at times 0
 * and 1. The first test also loads a clip track from JSON and checks that both tracks are sampled
 * every 0.25 from 0 up to, but not including, time 1. The second test checks that
 * ExportMappedTrack rescales samples from their own minimum and maximum into 0.05..0.95.
 */
using System.Linq;
using Autofac;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core.Application;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Model.Timeliner;
using SeldaVik.Core.Serialization.Timeliner;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Timeliner;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests.Timeliner
{
    public class TrackToTextureExporterTests
    {
        [Fact]
        public void TimelineAndClipTracksAreBakedIntoAFloatTextureOneTexelASample()
        {
            using (var container = SeldaVik.Tests.Core.ProjectLoadTests.Compose())
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            {
                var context = new RenderContext(device);
                // The keys run from 0 to 10 in a straight line, so times 0, 0.25, 0.5 and 0.75
                // give 0, 2.5, 5 and 7.5.
                var (timeline, track) = TimelineTrack(container, 0, 10);
                // A clip as /clips.json holds it, which TimelineLoader makes a float Bezier track.
                var clips = container.Resolve<ClipManagerBase>();
                // The JSON holds one group and one Bezier track bound to node Clip, keyed 0 at
                // time 0 and 10 at time 1. Its step and composite lists are empty.
                TimelineLoader.Load("{Groups:[{Id:'" + Group + "'}],TrackList:{BezierTracks:[{CommonData:{PatchId:'" + Group + "',NodeId:'" + Clip +
                    "'},Keyframes:[{CommonData:{Time:0},Value:0},{CommonData:{Time:1},Value:10}]}],StepTracks:[],CompositeTracks:[]}}",
                    clips, container.Resolve<Project>(), container.Resolve<SeldaVik.Core.ILogger>());

                var exporter = new TrackToTextureExporter(device, context, timeline, clips);
                // The clip's keys have no handles, so its curve eases in and out.
                foreach (var (baked, samples) in new[] { ((ITrack)track, new[] { 0f, 2.5f, 5f, 7.5f }), (clips.FindTrack(Clip), new[] { 0f, 1.5625f, 5f, 8.4375f }) })
                {
                    Assert.True(exporter.CanExport(baked));
                    using (var texture = exporter.ExportTrack(baked, 0.25f))
                    {
                        // Samples at 0, 0.25, 0.5 and 0.75: the last key's time is not sampled.
                        Assert.Equal(4, texture.Width);
                        Assert.Equal(Format.R32_Float, texture.Format);
                        // Compared element by element with exact float equality. Every expected
                        // value here is exactly representable as a float.
                        Assert.Equal(samples, ReadTexels(context, texture.Resource, 4));
                    }
                }
            }
        }

        /// <summary>
        /// These ids link the clip JSON's group to the track's PatchId, and name the node the clip
        /// track is found under.
        /// </summary>
        const string Group = "55555555-5555-5555-5555-555555555555", Clip = "66666666-6666-6666-6666-666666666666";

        [Fact]
        public void MappedFloatTrackIsRescaledFromItsOwnSampledRange()
        {
            using (var container = SeldaVik.Tests.Core.ProjectLoadTests.Compose())
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            {
                var context = new RenderContext(device);
                // Keys 2 and 6 sample to 2, 3, 4 and 5. The sampled range is therefore 2..5, not
                // the key range 2..6.
                var (timeline, track) = TimelineTrack(container, 2, 6);

                var exporter = new TrackToTextureExporter(device, context, timeline, container.Resolve<ClipManagerBase>());
                using (var texture = exporter.ExportMappedTrack(track, 0.25f))
                {
                    // Samples 2, 3, 4, 5 span 2..5, mapped onto 0.05..0.95.
                    var texels = ReadTexels(context, texture.Resource, 4);
                    // 0.05 + 0.9·(v−2)/3 maps 3 to 0.35 and 4 to 0.65. Rounding to four places
                    // absorbs float error in that arithmetic.
                    Assert.Equal(new[] { 0.05f, 0.35f, 0.65f, 0.95f }, texels.Select(t => (float)System.Math.Round(t, 4)));
                }
            }
        }

        static (TimelineManagerBase, Track<float>) TimelineTrack(IContainer container, float first, float last)
        {
            // Relies on the composed container listing a node with system name "test.source". The
            // returned bool is not checked.
            container.Resolve<IGlobalNodeLister>().TryFindBySystemName("test.source", out var meta);
            var root = (IInternalPatch)container.Resolve<Project>().MainGraph.RootPatch;
            var node = (Node)root.CreateNode(null, new NodeCreationArgs("S", 0, 0), new NodeInstanceCreationArguments(meta));
            var timeline = container.Resolve<TimelineManagerBase>();
            // Binds the track to the node's "Value" parameter, which must be a float parameter for
            // both casts to hold.
            var track = (Track<float>)timeline.RegisterTrack(node, (INodeParameter<float>)node.NodeContainer.GetParameter("Value"), false);
            // The times are 0 and 1, which fixes four samples at a 0.25 step.
            track.AddKeyFrame(0, first);
            track.AddKeyFrame(1, last);
            return (timeline, track);
        }

        static float[] ReadTexels(RenderContext context, Texture1D texture, int count)
        {
            var description = texture.Description;
            // A Direct3D 11 resource can only be mapped for reading if it is a staging resource.
            // The description is copied, and only usage, bind and CPU flags change.
            description.Usage = ResourceUsage.Staging;
            description.BindFlags = BindFlags.None;
            description.CpuAccessFlags = CpuAccessFlags.Read;
            using (var staging = new Texture1D(texture.Device, description))
            {
                // CopyResource needs matching size and format, which the copied description
                // guarantees.
                context.Context.CopyResource(texture, staging);
                context.Context.MapSubresource(staging, 0, MapMode.Read, MapFlags.None, out DataStream stream);
                using (stream)
                {
                    // Reads count floats from the start of the mapped data. The subresource is
                    // unmapped before the stream is disposed and the values are returned.
                    var texels = stream.ReadRange<float>(count);
                    context.Context.UnmapSubresource(staging, 0);
                    return texels;
                }
            }
        }
    }
}
