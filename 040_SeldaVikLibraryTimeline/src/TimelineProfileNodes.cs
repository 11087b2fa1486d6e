/*
 * Measures how long the timeline manager's last evaluation took. The stopwatch restarts when an
 * evaluation begins and stops when it ends, and Profile returns that stored duration.
 */
using System;
using System.Diagnostics;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    public class TimelineProfileNodes
    {
        private readonly TimelineManagerBase timeline;
        Stopwatch stopWatch = Stopwatch.StartNew();
        TimeSpan lastTime;

        public TimelineProfileNodes(TimelineManagerBase timeline)
        {
            if (timeline == null) throw new ArgumentNullException("timeline");
            this.timeline = timeline;
            // Both handlers are attached in the constructor, so timing covers every evaluation
            // from then on.
            this.timeline.BeginEvaluate += BeginEvaluate;
            this.timeline.EndEvaluate += EndEvaluate;
        }

        private void BeginEvaluate(object sender, EventArgs e)
        {
            stopWatch.Restart();
        }

        private void EndEvaluate(object sender, EventArgs e)
        {
            stopWatch.Stop();
            // lastTime changes only when an evaluation ends, so Profile reports a zero TimeSpan
            // until the first one completes.
            lastTime = stopWatch.Elapsed;
        }

        [OperatorAttribute(false)]
        [Metadata("flt.library.base.timeliner.profile", "Profile", "Timeline", SubCategory = "", Author = "jdoe")]
        public TimeSpan Profile()
        {
            return lastTime;
        }
    }
}
