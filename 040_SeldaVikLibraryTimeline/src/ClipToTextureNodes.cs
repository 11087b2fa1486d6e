/*
 * Samples one timeline track at a fixed frame rate into an array and uploads it as an immutable 1D
 * texture, so a shader can read an animation curve by texel index. Each public operator picks a
 * texel type and DXGI format and calls one of two generic builders, which differ only in whether
 * each sampled value goes through a conversion function first. Every operator on one instance
 * shares a single cached texture, one watched track and one reset flag. A later call with
 * different inputs rebuilds over what an earlier call built.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;
using SharpDX; 

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Bakes one keyframed track into an immutable 1D texture and rebuilds it only when the clip,
    /// rate, mode or constants change or the watched track's keyframes change.
    /// </summary>
    [ServiceImporter]
    public class ClipToTextureNodes : IDisposable
    {
        private readonly ClipManagerBase clips;
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        public ClipToTextureNodes(ClipManagerBase clips, Direct3D11GraphicsDevice graphicsDevice)
        {
            if (clips == null) throw new ArgumentNullException(nameof(clips));
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
            this.clips = clips;
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// ZeroToLast starts sampling at time 0 and FirstToLast starts at the first keyframe's
        /// time. In both modes, sampling stops one step before the last keyframe's time.
        /// </summary>
        public enum Mode
        {
            ZeroToLast,
            FirstToLast
        }

        /// <summary>
        /// Returns null when the track is missing or its DataType is not exactly T. A mismatched
        /// track therefore yields no texture rather than an evaluator of the wrong type.
        /// </summary>
        private ITrackEvaluator<T> GetTrackEvaluator<T>(ITrack track)
        {
            if (track == null) return null;

            if (track.DataType != typeof(T)) return null;
            return clips.GetEvaluator<T>(track);
        }

        /// <summary>
        /// This cache is shared by all operators on this instance. It holds the last built texture,
        /// or null when nothing could be built, plus the inputs it was built from, which each call
        /// compares to decide whether to rebuild.
        /// </summary>
        Texture1dReadView currentClip;
        float currentFramesPerSecond = 60f;
        Guid currentClipId;
        /// <summary>
        /// Set by an input change or by a keyframe event on the watched track, and cleared after a
        /// rebuild. Any number of events between two calls cause only one rebuild, on the next
        /// call.
        /// </summary>
        bool reset;
        Mode currentMode;
        ITrack currentTrack;
        /// <summary>
        /// These are compared only by GetClipTextureValueToVector3. The other operators leave them
        /// untouched.
        /// </summary>
        float currentConstantValue;
        bool currentXConstant;
        bool currentYConstant;
        bool currentZConstant;

        /// <summary>
        /// Used when the track's value type differs from the texel type. conversionFunc maps each
        /// sampled TSource to the TDest written into the texture.
        /// </summary>
        private Texture1dReadView GetClipTexture<TSource, TDest>(
            [Clip]Guid clipId,
            Func<TSource, TDest> conversionFunc,
            SharpDX.DXGI.Format format,
            Mode mode = Mode.ZeroToLast,
            float framesPerSecond = 60f
        ) where TDest : struct
        {
            // A changed clip, rate or mode is stored here and forces a rebuild below.
            if (currentClipId != clipId || currentFramesPerSecond != framesPerSecond || mode != currentMode)
            {
                reset = true;
                currentClipId = clipId;
                currentFramesPerSecond = framesPerSecond;
                currentMode = mode;
            }
            if (reset)
            {
                // The previous texture is released first. If the checks below fail, currentClip
                // stays null and the caller receives null.
                SeldaVik.Core.Utilities.SafeDispose(ref currentClip);

                // Handlers come off the old track before the lookup. Without this, rebuilding for
                // the same track would attach a second set and every keyframe edit would fire
                // twice.
                if (currentTrack != null)
                {
                    currentTrack.KeyFrameAdded -= OnChange;
                    currentTrack.KeyFrameRemoved -= OnChange;
                    currentTrack.KeyFramesChanged -= Change2;
                }

                var track = clips.Timeline.FindTrackById(clipId);
                if (track != null)
                {
                    currentTrack = track;
                    currentTrack.KeyFrameAdded += OnChange;
                    currentTrack.KeyFrameRemoved += OnChange;
                    currentTrack.KeyFramesChanged += Change2;
                }
                // At least two keyframes are needed to span a time range. A track with zero or one
                // keyframe produces no texture.
                if (track != null && track.RawKeyFrames.Count > 1)
                {
                    var evaluator = GetTrackEvaluator<TSource>(track);
                    if (evaluator != null)
                    {
                        var start = mode == Mode.ZeroToLast ? 0 : track.RawKeyFrames[0].Time;
                        // Example: keyframes at 1.0 s and 3.0 s at 60 fps give (3.0-0)*60 = 180
                        // texels in ZeroToLast and (3.0-1.0)*60 = 120 in FirstToLast. Math.Max
                        // keeps at least one texel when the span rounds down to zero.
                        var numTextures = Math.Max(1, (int)((track.RawKeyFrames[track.RawKeyFrames.Count - 1].Time - start) * currentFramesPerSecond));
                        var textures = new TDest[numTextures];
                        for (int i = 0; i < numTextures; i++)
                        {
                            // i is divided by a float, so the sample times step by 1/fps. Texel
                            // 179 at 60 fps is sampled at 179/60 ≈ 2.983 s, just before the last
                            // keyframe.
                            var time = start + (i / currentFramesPerSecond);
                            textures[i] = conversionFunc(evaluator.GetValue(time, PlayMode.Once));
                        }
                        // The stream exists only to hand the array to CreateImmutableTexture1d and
                        // is disposed as soon as the texture exists.
                        using (var stream = SharpDX.DataStream.Create(textures, true, true))
                        {
                            currentClip = graphicsDevice.ResourceFactory.CreateImmutableTexture1d(textures.Length, format, stream);
                        }
                    }
                }
                reset = false;
            }
            return currentClip;
        }


        /// <summary>
        /// The same as the converting builder, except each sampled T is stored directly. T must
        /// match both the track's DataType and the memory layout of the given format.
        /// </summary>
        private Texture1dReadView GetClipTexture<T>(
            [Clip]Guid clipId,
            SharpDX.DXGI.Format format,
            Mode mode = Mode.ZeroToLast,
            float framesPerSecond = 60f
        ) where T : struct
        {
            if (currentClipId != clipId || currentFramesPerSecond != framesPerSecond || mode != currentMode)
            {
                reset = true;
                currentClipId = clipId;
                currentFramesPerSecond = framesPerSecond;
                currentMode = mode;
            }
            if (reset)
            {
                SeldaVik.Core.Utilities.SafeDispose(ref currentClip);

                if (currentTrack != null)
                {
                    currentTrack.KeyFrameAdded -= OnChange;
                    currentTrack.KeyFrameRemoved -= OnChange;
                    currentTrack.KeyFramesChanged -= Change2;
                }

                var track = clips.Timeline.FindTrackById(clipId);
                if (track != null)
                {
                    currentTrack = track;
                    currentTrack.KeyFrameAdded += OnChange;
                    currentTrack.KeyFrameRemoved += OnChange;
                    currentTrack.KeyFramesChanged += Change2;
                }
                if (track != null && track.RawKeyFrames.Count > 1)
                {
                    var evaluator = GetTrackEvaluator<T>(track);
                    if (evaluator != null)
                    {
                        var start = mode == Mode.ZeroToLast ? 0 : track.RawKeyFrames[0].Time;
                        var numTextures = Math.Max(1, (int)((track.RawKeyFrames[track.RawKeyFrames.Count - 1].Time - start) * currentFramesPerSecond));
                        var textures = new T[numTextures];
                        for (int i = 0; i < numTextures; i++)
                        {
                            var time = start + (i / currentFramesPerSecond);
                            textures[i] = evaluator.GetValue(time, PlayMode.Once);
                        }
                        using (var stream = SharpDX.DataStream.Create(textures, true, true))
                        {
                            currentClip = graphicsDevice.ResourceFactory.CreateImmutableTexture1d(textures.Length, format, stream);
                        }
                    }
                }
                reset = false;
            }
            return currentClip;
        }

        [OperatorAttribute(false)]
        [Metadata("flt.library.graphics.cliptotexture1d", "ClipToTexture", "Value", SubCategory = "", Author = "jdoe")]
        public Texture1dReadView GetClipTextureValue([Clip]Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            // One float per texel, stored as a single 32-bit float channel.
            return GetClipTexture<float>(clipId, SharpDX.DXGI.Format.R32_Float, mode, framesPerSecond);
        }

        [OperatorAttribute(false)]
        [Metadata("flt.library.graphics.cliptotexture2d", "ClipToTexture", "Vector2", SubCategory = "", Author = "jdoe")]
        public Texture1dReadView GetClipTextureVector2([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            return GetClipTexture<Vector2>(clipId, SharpDX.DXGI.Format.R32G32_Float, mode, framesPerSecond);
        }

        [OperatorAttribute(false)]
        [Metadata("flt.library.graphics.cliptotexture3d", "ClipToTexture", "Vector3", SubCategory = "", Author = "jdoe")]
        public Texture1dReadView GetClipTextureVector3([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            // Each Vector3 is padded to a Vector4 with W = 1 to fill the four-channel format.
            return GetClipTexture<Vector3, Vector4>(clipId, v3 => new Vector4(v3, 1f), SharpDX.DXGI.Format.R32G32B32A32_Float, mode, framesPerSecond);
        }
        
        [OperatorAttribute(false)]
        [Metadata("flt.library.graphics.cliptotexturevaluetoVector3", "ClipToTexture", "ValueToVector3", SubCategory = "", Author = "jdoe")]
        public Texture1dReadView GetClipTextureValueToVector3([Clip]Guid clipId, float constantValue, bool isXConstant, bool isYConstant, bool isZConstant, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            // The builder's own check never sees the constants or the axis flags. A change here
            // must set reset itself, or the old texture would keep the previous mapping.
            if (constantValue != currentConstantValue || isXConstant != currentXConstant
                || isYConstant != currentYConstant || isZConstant != currentZConstant)
            {
                reset = true;
                currentConstantValue = constantValue;
                currentXConstant = isXConstant;
                currentYConstant = isYConstant;
                currentZConstant = isZConstant;
            }

            // These locals are captured by the conversion lambda below.
            bool xCst = isXConstant;
            bool yCst = isYConstant;
            bool zCst = isZConstant;
            float cst = constantValue;

            // Example: with constantValue 0.5 and only isYConstant set, a sampled 2.0 becomes
            // (2.0, 0.5, 2.0, 1). An axis that is not held constant takes the track value.
            var convert = new Func<float, Vector4>(f =>
            {
                var v = new Vector4();
                v.W = 1;
                v.X = xCst ? cst : f;
                v.Y = yCst ? cst : f;
                v.Z = zCst ? cst : f;
                return v;
            });
            return GetClipTexture<float, Vector4>(clipId, convert, SharpDX.DXGI.Format.R32G32B32A32_Float, mode, framesPerSecond);
        }

        [OperatorAttribute(false)]
        [Metadata("flt.library.graphics.cliptotexturecolor", "ClipToTexture", "Color", SubCategory = "", Author = "jdoe")]
        public Texture1dReadView GetClipTextureColor([Clip]Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
        {
            // Color4 samples are stored directly as four float channels.
            return GetClipTexture<Color4>(clipId, SharpDX.DXGI.Format.R32G32B32A32_Float, mode, framesPerSecond);
        }

        /// <summary>
        /// Handles the event that carries plain EventArgs. It only flags a rebuild, and the texture
        /// is rebuilt on the next operator call.
        /// </summary>
        private void Change2(object sender, EventArgs e)
        {
            reset = true;
        }

        /// <summary>
        /// Handles keyframe add and remove events. It ignores the keyframe argument and only flags
        /// a rebuild.
        /// </summary>
        private void OnChange(object sender, Keyframe e)
        {
            reset = true;
         
        }

        /// <summary>
        /// Releases the cached texture.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref currentClip);
        }
    }
}
