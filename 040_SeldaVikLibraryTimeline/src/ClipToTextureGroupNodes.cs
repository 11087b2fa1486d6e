/*
 * Bakes every track of type `T` in a clip group into one immutable 1D texture array, one array
 * slice per track. There is no cache: each call disposes the previous texture and rebuilds from
 * scratch. All tracks share one sample count, taken from the longest track, and every track is
 * sampled from time 0. The samples are gathered into one flat array, split into one data stream
 * per slice, and handed to the resource factory.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    public class ClipToTextureGroupNodes:IDisposable
    {
        private readonly ClipManagerBase clips;
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Owned texture from the last call; it is replaced on every call and released in
        /// `Dispose`.
        /// </summary>
        Texture1dReadView currentClip;

        public ClipToTextureGroupNodes(ClipManagerBase clips, Direct3D11GraphicsDevice graphicsDevice)
        {

            if (clips == null)
                throw new ArgumentNullException(nameof(clips));

            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.clips = clips;
            this.graphicsDevice = graphicsDevice;
        }

        public enum Mode
        {
           ZeroToLast, FirstToLast
        }

        ITrackEvaluator<T> GetTrackEvaluator<T>(ITrack track)
        {
            if (track == null)
                return null;
          
            if (track.DataType != typeof(T))
                return null;

            return clips.GetEvaluator<T>(track);
        }

        private Texture1dReadView GetClipTexture<T>([Clip] Guid groupId, Format format, float framesPerSecond = 60f) where T : struct
        {
            // Disposed up front, so even a call that finds no tracks releases the previous
            // texture.
            Utilities.SafeDispose(ref currentClip);

            // Ends as the largest `MaxTime` among the matching tracks, so shorter tracks are
            // sampled past their end.
            float time = 0f;

            var evaluators = new List<ITrackEvaluator<T>>();

            var groups = clips.Timeline.Groups;
            // Every group is scanned rather than stopping at the first match, so tracks from all
            // groups with this id are collected.
            for (int t = 0; t < groups.Count; t++)
            {
                var group = groups[t];
                if (group.GroupId == groupId)
                {
                    var tracks = group.Tracks;
                    for (int i = 0; i < tracks.Count; i++)
                    {
                        if (tracks[i].DataType == typeof(T))
                        {
                            evaluators.Add(GetTrackEvaluator<T>(tracks[i]));

                            if (tracks[i].MaxTime() > time) 
                                time = tracks[i].MaxTime();
                        }
                    }
                }
            }

            if (evaluators.Count == 0)
                return null;

            // The sample count truncates. For example, a 2.5 s group at 60 fps gives 150 samples.
            // A group shorter than one frame still gives 1.
            int sample = Math.Max(1, (int)(time * framesPerSecond));

            // Track-major layout: with 3 tracks and 150 samples, track 1 occupies indices 150–299.
            // The stream split below relies on this order.
            var data = new T[sample * evaluators.Count];
            int index = 0;
            foreach (var evaluator in evaluators)
            {
                for (int i = 0; i < sample; i++)
                {
                    // Every track starts at time 0 and is evaluated with `PlayMode.Once`,
                    // regardless of where its first key lies.
                    float realtime = i / framesPerSecond;
                    data[index] = evaluator.GetValue(realtime, PlayMode.Once);
                    index++;
                }
            }

            var dataStreams = new DataStream[evaluators.Count];
            for (int i = 0; i < dataStreams.Length; i++)
            {
                // Each stream holds exactly one slice, and its position is reset to 0 so the
                // factory reads from the start.
                var dataStream = new DataStream(sample * Marshal.SizeOf<T>(), true, true);
                dataStream.WriteRange(data, i * sample, sample);
                dataStream.Position = 0;
                dataStreams[i] = dataStream;
            }

            // Width is the sample count and the element size is `Marshal.SizeOf<T>()`. The format
            // passed in must match `T`'s layout, for example `R32G32_Float` for `Vector2`.
            currentClip = graphicsDevice.ResourceFactory.CreateImmutableTexture1dArray(sample, Marshal.SizeOf<T>(), format, dataStreams);

            // The streams are only needed during creation and are released right after.
            Utilities.SafeDisposeAll(dataStreams);
            return currentClip;
        }


        /// <summary>
        /// Each public node pairs its element type with a matching DXGI float format.
        /// </summary>
        [Metadata("flt.library.graphics.grouptotexture1d", "GroupToTexture", "Value", SubCategory = "", Author = "daldetro"), Operator(false), FlowControl("Apply", true)]
        public Texture1dReadView GetClipTextureValue([ClipGroup] Guid groupId, float framesPerSecond = 60f)
        {
            return GetClipTexture<float>(groupId, Format.R32_Float, framesPerSecond);
        }

        [Metadata("flt.library.graphics.grouptotexture2d", "GroupToTexture", "Vector2", SubCategory = "", Author = "daldetro"), Operator(false), FlowControl("Apply", true)]
        public Texture1dReadView GetClipTextureVector2([ClipGroup] Guid groupId, float framesPerSecond = 60f)
        {
            return GetClipTexture<Vector2>(groupId, Format.R32G32_Float, framesPerSecond);
        }

        [Metadata("flt.library.graphics.grouptotexturecolor", "GroupToTexture", "Color", SubCategory = "", Author = "daldetro"), Operator(false), FlowControl("Apply", true)]
        public Texture1dReadView GetClipTextureColor([ClipGroup] Guid groupId, float framesPerSecond = 60f)
        {
            return GetClipTexture<Color4>(groupId, Format.R32G32B32A32_Float, framesPerSecond);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref currentClip);
        }

    }
}
