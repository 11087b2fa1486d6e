/*
 * Samples a timeline track into an immutable one-dimensional texture at a chosen frame rate and
 * keeps that texture until something changes. The three public nodes differ only in the value type
 * and the matching texture format. All three share one cached texture and one track subscription.
 * GetClipTexture rebuilds when the clip id, frame rate or mode differ from the last call, or when
 * a keyframe event from the watched track has set the reset flag. The event handlers only set that
 * flag, so the rebuild waits for the next call.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;
using SharpDX.DXGI;
using System;
using System.ComponentModel.Composition;

namespace SeldaVik.Library.Timeline
{
   [ServiceImporter]
   public class ClipToTextureNodes : IDisposable
   {
      private readonly ClipManagerBase clips;
      private readonly Direct3D11GraphicsDevice graphicsDevice;

      private Texture1dReadView currentClip;
      private Guid currentClipId;
      private ITrack currentTrack;
      private float currentFramesPerSecond = 60f;
      private bool reset = false;
      private Mode currentMode = Mode.ZeroToLast;

      public ClipToTextureNodes(ClipManagerBase clips, Direct3D11GraphicsDevice graphicsDevice)
      {
         if (clips == null) throw new ArgumentNullException(nameof(clips));
         if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

         this.clips = clips;
         this.graphicsDevice = graphicsDevice;
      }

      private ITrackEvaluator<T> GetTrackEvaluator<T>(ITrack track)
      {
         // Returns null for a missing track or for one whose data type is not exactly T, which
         // leaves the cached texture null.
         if (track == null) return null; 
         if (track.DataType != typeof(T)) return null;
         return clips.GetEvaluator<T>(track);
      }

      private Texture1dReadView GetClipTexture<T>([Clip] Guid clipId, Format format, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f) where T : struct
      {
         if (currentClipId != clipId || currentFramesPerSecond != framesPerSecond ||
             mode != currentMode)
         {
            reset = true;
            currentClipId = clipId;
            currentFramesPerSecond = framesPerSecond;
            currentMode = mode;
         }

         if (reset)
         {
            // The old texture is released first, so a rebuild that produces nothing yields null
            // instead of the previous data.
            Utilities.SafeDispose(ref currentClip);

            // Handlers are detached from the previously watched track before they are attached to
            // the new one.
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

               // A track needs at least two keyframes to define a time span. With one or zero
               // keyframes the node returns null until a keyframe edit resets it.
               if (track.RawKeyFrames.Count > 1)
               {
                  var evaluator = GetTrackEvaluator<T>(track);
                  if (evaluator != null)
                  {
                     // ZeroToLast starts sampling at time zero and FirstToLast at the first
                     // keyframe; both end at the last keyframe.
                     var min = mode == Mode.ZeroToLast ? 0 : track.RawKeyFrames[0].Time;
                     var max = track.RawKeyFrames[track.RawKeyFrames.Count - 1].Time;
                     var dt = max - min;

                     // The count is truncated and never below 1. For example, keyframes at 1 s and
                     // 3 s sampled at 60 fps give 120 texels in FirstToLast mode and 180 in
                     // ZeroToLast mode.
                     int texel_count = Math.Max(1, (int)(dt * currentFramesPerSecond));

                     var values = new T[texel_count];

                     for (int i = 0; i < texel_count; i++)
                     {
                        // Texel i holds the value at min + i/fps. In the FirstToLast example the
                        // last sample falls at about 2.983 s, so the time of the last keyframe
                        // itself is not sampled.
                        var t = min + i / currentFramesPerSecond;
                        values[i] = evaluator.GetValue(t, PlayMode.Evaluate);
                     }

                     using (var ds = SharpDX.DataStream.Create<T>(values, true, true))
                     using (var texture = ImmutableTexture1d.SingleArray(
                        graphicsDevice, values.Length, format, ds))
                        currentClip = new Texture1dReadView(texture);
                  }
               }
            }

            // Cleared even when no texture was built, so a missing or too short track is not tried
            // again until an input or a keyframe changes.
            reset = false;
         }

         return currentClip;
      }

      [Metadata("flt.library.graphics.cliptotexture1d", "ClipToTexture", "Value", SubCategory="", Author = "jdoe")]
      [Operator(false)]
      public Texture1dReadView GetClipTextureValue([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
      {
         // R32_Float, R32G32_Float and R32G32B32A32_Float match the component layouts of float,
         // Vector2 and Color4, whose values are written into the texture's data stream.
         return GetClipTexture<float>(clipId, Format.R32_Float, mode, framesPerSecond);
      }


      [Metadata("flt.library.graphics.cliptotexture2d", "ClipToTexture", "Vector2", SubCategory="", Author = "jdoe")]
      [Operator(false)]
      public Texture1dReadView GetClipTextureVector2([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
      {
         return GetClipTexture<SharpDX.Vector2>(clipId, Format.R32G32_Float, mode, framesPerSecond);
      }

      [Metadata("flt.library.graphics.cliptotexturecolor", "ClipToTexture", "Color", SubCategory="", Author = "jdoe")]
      [Operator(false)]
      public Texture1dReadView GetClipTextureColor([Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60f)
      {
         return GetClipTexture<SharpDX.Color4>(clipId, Format.R32G32B32A32_Float, mode, framesPerSecond);
      }

      void Change2(object sender, EventArgs e)
      {
         reset = true;
      }

      void OnChange(object sender, Keyframe e)
      {
         reset = true;
      }

      public void Dispose()
      {
         Utilities.SafeDispose(ref currentClip);
      }

      public enum Mode
      {
         ZeroToLast,
         FirstToLast,
      }
   }
}
