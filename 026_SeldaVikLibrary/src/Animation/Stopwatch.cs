/*
 * Reports elapsed time from a lazily created system stopwatch that runs while enabled is true and
 * pauses, keeping its elapsed time, while it is false.
 */
using System.Diagnostics;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [StatefulAttribute]
    public class StopWatch
    {
        private Stopwatch stopswatch;

        [Metadata("flt.library.base.diagnostics.stopwatch", "Stopwatch", "Animation",
            SubCategory = "Diagnostics", Author = "Seldavik",
            Help =
                "Uses an operating system stopwatch for animation, please note, that this should be used for diagnostic purposes only")]
        [Slicewise(false)]
        [Operator(false)]
        public System.TimeSpan Stopwatch(bool enabled = true,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset = false)
        {
            if (stopswatch == null)
                stopswatch = System.Diagnostics.Stopwatch.StartNew();

            // Reset zeroes and stops the watch, and the enabled check below restarts it, so a
            // reset while enabled returns almost zero and then counts on.
            if (reset)
                stopswatch.Reset();

            if (!enabled && stopswatch.IsRunning)
                stopswatch.Stop();

            if (enabled && !stopswatch.IsRunning)
                stopswatch.Start();

            return stopswatch.Elapsed;
        }
    }
}
