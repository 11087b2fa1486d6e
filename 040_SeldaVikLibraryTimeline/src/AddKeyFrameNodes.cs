/*
 * Writes a spread of time/value pairs as keyframes into a step track, then asks the timeline
 * manager to invalidate. Only the first slice of the track spread and of the append spread are
 * read. Any track that is not a `StepTrack<T>` is left untouched.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    public class AddKeyFrameNodes
    {

        private readonly TimelineManagerBase timeline;

        public AddKeyFrameNodes(TimelineManagerBase timeline)
        {
            this.timeline = timeline;
        }

        [Metadata("flt.library.base.timeliner.setkeyframes", "SetKeyFrames", "Timeline", SubCategory = "", Author = "daldetro"), Operator(true), FlowControl("Apply", true)]
        public void SetKeyFrames<T>(Spread<ITrack> track, Spread<float> time, Spread<T> value, Spread<bool> append)
        {
            if (track.SliceCount > 0 && track[0] != null)
            {
                // The keyframe count comes from `SpreadUtilities.SpreadMax` over the time and
                // value spreads. Each index `i` pairs `time[i]` with `value[i]`.
                var size = SpreadUtilities.SpreadMax(time, value);
      
                var firstTrack = track[0];

                // Only a `StepTrack` of the same `T` as the values matches. Every other track kind
                // falls to `default` and nothing is written.
                switch (firstTrack)
                {
                    case StepTrack<T> t:
                        // When append is false, existing keys are cleared, so the track ends up
                        // holding only this batch.
                        if (!append[0])
                            t.Clear();
                        var keyframes = new Keyframe<T>[size];
                        for (int i = 0; i < size; i++)
                        {
                            var key = new Keyframe<T>(time[i], value[i]);
                            keyframes[i] = key;
                        }
                        t.AddKeyFrames(keyframes);
                        // Runs only after keys were actually added, so callers of the timeline see
                        // the new keys.
                        timeline.Invalidate();
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
