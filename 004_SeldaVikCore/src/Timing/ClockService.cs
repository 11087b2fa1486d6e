/*
 * Provides the current clock, which is a default StopwatchClock unless a custom clock has been
 * installed.
 */
using System;
using SeldaVik.Core.Services;

namespace SeldaVik.Core.Timing
{
    [ApplicationService("Clock")]
    public sealed class ClockService
    {
        private IClock2 defaultClock;

        private IClock2 customClock;

        public ClockService()
        {
            this.defaultClock = new StopwatchClock();
        }

        public IClock2 CurrentClock => customClock ?? defaultClock;

        /// <summary>
        /// Only one custom clock at a time: a second call while one is set returns false and keeps
        /// the first.
        /// </summary>
        public bool SetCustomClock(IClock2 clock)
        {
            if (this.customClock == null)
            {
                this.customClock = clock;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the custom clock only when given that same instance; any other clock throws, and
        /// false means no custom clock was set.
        /// </summary>
        public bool ResetClock(IClock2 clock)
        {
            if (this.customClock != null && this.customClock == clock)
            {
                this.customClock = null;
                return true;
            }
            else if (this.customClock != null && this.customClock != clock)
                throw new InvalidOperationException("Tried to release a non assigned clock");
            return false;
        }
    }
}
