/*
 * Bakes one clip track into an immutable GPU structured buffer by sampling its evaluator at a
 * fixed frame rate. The built view is cached together with the clip id, frame rate and mode it was
 * built from. It is rebuilt when any of these changes, or when the tracked clip reports added,
 * removed or changed keyframes. The four public nodes differ only in the element type they sample.
 * Event handlers only raise a flag, so the rebuild itself happens on the next node call.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;
using System;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    public class ClipToBufferNodes : IDisposable
    {
        private readonly ClipManagerBase clips;
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Cached view returned by every call until the next rebuild. It is released on rebuild and
        /// in `Dispose`.
        /// </summary>
        private StructuredBufferReadView currentClip;
        private Guid currentClipId;
        /// <summary>
        /// Set by parameter changes or track events; it is consumed and cleared inside
        /// `GetClipTexture`.
        /// </summary>
        private bool reset;
        private Mode currentMode;
        /// <summary>
        /// Track whose keyframe events are currently subscribed, so they can be removed before
        /// switching tracks.
        /// </summary>
        private ITrack currentTrack;
        private float currentFramesPerSecond = 60f;

        public ClipToBufferNodes(ClipManagerBase clips, Direct3D11GraphicsDevice graphicsDevice)
        {

            if (clips == null)
                throw new ArgumentNullException(nameof(clips));

            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.clips = clips;
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// `ZeroToLast` samples from time 0, and `FirstToLast` starts at the first keyframe's time.
        /// Both end at the last keyframe.
        /// </summary>
        public enum Mode
        {
            ZeroToLast, FirstToLast
        }

        /// <summary>
        /// Unlike `ClipNodes`, there is no linear-timeline fallback; only the clip manager is
        /// asked.
        /// </summary>
        ITrackEvaluator<T> GetTrackEvaluator<T>(ITrack track)
        {
            if (track == null)
                return null;

            if (track.DataType != typeof(T))
                return null;

            return clips.GetEvaluator<T>(track);
        }

        private StructuredBufferReadView GetClipTexture<T>([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f) where T : struct
        {
            if (currentClipId != clipId || currentFramesPerSecond != framesPerSecond || mode!= currentMode)
            {
                reset = true;
                currentClipId = clipId;
                currentFramesPerSecond = framesPerSecond;
                currentMode = mode;
            }

            if (reset)
            {
                // The old view is disposed and the old track's handlers are removed before looking
                // up the new track. Otherwise the previous clip's edits would keep forcing
                // rebuilds.
                Utilities.SafeDispose(ref currentClip);

                if (currentTrack != null)
                {
                    currentTrack.KeyFrameAdded -= OnChange;
                    currentTrack.KeyFrameRemoved -= OnChange;
                    currentTrack.KeyFramesChanged -= Change2;
                }

                var track = clips.Timeline.FindTrackById(clipId);

                if (track != null)
                {
                    // Subscribing before the keyframe and evaluator checks means a short track or
                    // a type mismatch still triggers a rebuild when keys change.
                    currentTrack = track;
                    currentTrack.KeyFrameAdded += OnChange;
                    currentTrack.KeyFrameRemoved += OnChange;
                    currentTrack.KeyFramesChanged += Change2;

                    // At least two keyframes are needed to build a buffer. With fewer, or with a
                    // type mismatch, the returned view is whatever `currentClip` holds after the
                    // dispose above.
                    if (track.RawKeyFrames.Count > 1)
                    {
                        var evaluator = GetTrackEvaluator<T>(track);

                        if (evaluator != null)
                        {
                            var startTime = mode==Mode.ZeroToLast? 0 : track.RawKeyFrames[0].Time;
                            var endTime = track.RawKeyFrames[track.RawKeyFrames.Count-1].Time;

                            // Worked example: keys at 1 s and 3 s at 60 fps give (3−1)·60 = 120
                            // samples in `FirstToLast`, or 3·60 = 180 in `ZeroToLast`. A span
                            // under one frame still yields 1 sample.
                            int sample = Math.Max(1, (int)((endTime-startTime)*currentFramesPerSecond));

                            var data = new T[sample];
                            for (int i = 0; i < sample; i++)
                            {
                                // Sample `i` sits at `startTime + i/fps`, so the last sample falls
                                // just before `endTime`, not on it.
                                float realtime = startTime +  i / currentFramesPerSecond;
                                data[i] = evaluator.GetValue(realtime, PlayMode.Once);
                            }
                            using (var dataStream = SharpDX.DataStream.Create(data, true, true))
                            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(data, data.Length))
                            {
                                // Only the read view outlives this block; the buffer object itself
                                // is disposed by the `using`.
                                currentClip = buffer.AcquireReadView();
                            }
                        }
                    }
                }
                // Cleared even when no track was found, so a missing clip is not searched for
                // again until a parameter or event changes.
                reset = false;
            }
            return currentClip;
        }

        [Metadata("flt.library.graphics.cliptobufferfloat", "ClipToBuffer", "Float", SubCategory = "", Author = "daldetro"), Operator(false)]
        public StructuredBufferReadView GetClipBufferValue([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            return GetClipTexture<float>(clipId, mode, framesPerSecond);
        }

        [Metadata("flt.library.graphics.cliptobuffer2d", "ClipToBuffer", "Vector2", SubCategory = "", Author = "daldetro"), Operator(false)]
        public StructuredBufferReadView GetClipBufferVector2([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            return GetClipTexture<Vector2>(clipId, mode, framesPerSecond);
        }

        [Metadata("flt.library.graphics.cliptobuffer3d", "ClipToBuffer", "Vector.", SubCategory = "", Author = "daldetro"), Operator(false)]
        public StructuredBufferReadView GetClipBufferVector3([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            return GetClipTexture<Vector3>(clipId,mode, framesPerSecond);
        }

        [Metadata("flt.library.graphics.cliptobuffercolor", "ClipToBuffer", "Color", SubCategory = "", Author = "daldetro"), Operator(false)]
        public StructuredBufferReadView GetClipBufferColor([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            return GetClipTexture<Color4>(clipId,mode, framesPerSecond);
        }

        /// <summary>
        /// Called for a bulk keyframe change; it only marks the cache stale.
        /// </summary>
        private void Change2(object sender, EventArgs e)
        {
            reset = true;
        }

        /// <summary>
        /// Called for a single added or removed keyframe; same effect as `Change2`.
        /// </summary>
        private void OnChange(object sender, Keyframe e)
        {
            reset = true;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref currentClip);
        }

    }
}
