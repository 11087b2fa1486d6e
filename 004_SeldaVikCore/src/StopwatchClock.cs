using System;
using System.Diagnostics;

namespace SeldaVik.Core
{
    /// <summary>
    /// Wall clock on a stopwatch; it runs from construction. Pause holds the time, Play resumes it,
    /// Stop rewinds to zero and holds.
    /// </summary>
    public sealed class StopwatchClock : IClock2
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public TimeSpan CurrentTime => stopwatch.Elapsed;

        /// <summary>
        /// Total running time of the stopwatch, the same span as CurrentTime.
        /// </summary>
        public TimeSpan Elapsed => stopwatch.Elapsed;

        public void Pause()
        {
            stopwatch.Stop();
        }

        public void Play()
        {
            stopwatch.Start();
        }

        public void Stop()
        {
            stopwatch.Reset();
        }
    }
}
