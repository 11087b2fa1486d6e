/*
 * Counts the tracks on the timeline and the raw keyframes across all of them. Both counts are 0
 * for an empty timeline.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    public class StatNodes
    {
        private readonly TimelineManagerBase timeline;

        public StatNodes(TimelineManagerBase timeline)
        {
            if (timeline == null) throw new ArgumentNullException(nameof(timeline));
            this.timeline = timeline;
        }

        [OperatorAttribute(false)]
        [Metadata("flt.library.base.timeliner.stats", "Stats", "Timeline", SubCategory = "", Author = "jdoe")]
        public void Stats(out int trackCount, out int keyFrameCount)
        {
            var tracks = this.timeline.Timeline.AllTracks;
            trackCount = tracks.Count;
            keyFrameCount = 0;
            // Sums each track's raw keyframe count.
            foreach (var track in tracks)
            {
                keyFrameCount += track.RawKeyFrames.Count;
            }
        }
    }
}
