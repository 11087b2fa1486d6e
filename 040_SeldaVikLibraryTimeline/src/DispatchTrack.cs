/*
 * Plays a track once each time it is triggered, timed against the context clock and scaled by
 * speed, and outputs the track's value at time 0 whenever it is idle. The instance remembers the
 * track, its evaluator, its last keyframe time and the moment the dispatch started, across calls.
 * Passing a different track object resets all of this.
 */
using System;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    [OpenGeneric]
    public class DispatchTrack<TValue>
    {

        private IFlareContext flareContext;
        private ClipManagerBase clips;
        private ITrack currentTrack;
        private ITrackEvaluator<TValue> currentTrackEvaluator;
        private bool isdispatching;
        private TimeSpan startDispatchTime;
        private float maxtracklength;

        public DispatchTrack(IFlareContext flareContext, ClipManagerBase clips)
        {
            this.flareContext = flareContext;
            this.clips = clips;
        }

        [OperatorAttribute(false)]
        [Slicewise(false)]
        [Metadata("flt.library.timeline.dispatchclip", "DispatchClip", "Timeline", SubCategory = "Animation", Author = "jdoe")]
        public TValue Apply(out bool valid, ITrack track, bool start, bool cancel, float speed = 1.0f)
        {
            // The track is compared by reference. Any new track object stops a running dispatch
            // and resolves its evaluator again.
            if (!ReferenceEquals(track, currentTrack))
            {
                currentTrack = track;
                isdispatching = false;
                currentTrackEvaluator = null;
                if (currentTrack != null && typeof(TValue) == currentTrack.DataType)
                {
                    currentTrackEvaluator = clips.GetEvaluatorOrNull<TValue>(track);
                    if (currentTrackEvaluator != null)
                    {
                        // The dispatch ends once local time passes this value. A track with no
                        // keyframes gives 0.
                        maxtracklength = currentTrack.RawKeyFrames.Any() ? currentTrack.RawKeyFrames.Last().Time : 0f;
                    }
                }
            }


            if (currentTrackEvaluator != null)
            {
                valid = true;
                // cancel is checked before start and before a running dispatch, so it wins over
                // both and returns the value at time 0.
                if (cancel)
                {
                    isdispatching = false;
                    return currentTrackEvaluator.GetValue(0, PlayMode.Once);
                }

                if (isdispatching)
                {
                    // Example: with the dispatch started at 10 s, speed 2 and a context time of
                    // 11.5 s, local time is (11.5-10)*2 = 3 s. If the last keyframe sits at 2.5 s,
                    // this call ends the dispatch.
                    var localtimespan = (float)(flareContext.Time.TotalSeconds - startDispatchTime.TotalSeconds) * speed;
                    if (localtimespan > maxtracklength)
                    {
                        isdispatching = false;
                        return currentTrackEvaluator.GetValue(0, PlayMode.Once);
                    }
                    else
                    {
                        return currentTrackEvaluator.GetValue(localtimespan, PlayMode.Once);
                    }
                }
                else if (start)
                {
                    // A start during a running dispatch is ignored, since this branch is reached
                    // only when idle. The triggering call still returns the value at time 0, and
                    // sampling begins on the next call.
                    isdispatching = true;
                    startDispatchTime = flareContext.Time;
                }

                return currentTrackEvaluator.GetValue(0, PlayMode.Once);
            }
            else
            {
                // valid is false when there is no evaluator: the track is null, its type differs
                // from TValue, or the manager returns none.
                valid = false;
                return default(TValue);
            }
        }
    }
}
