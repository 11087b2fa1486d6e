/*
 * Measures time per frame: each OnBeginFrame of the context copies a stopwatch's elapsed time into
 * CurrentTime. The stopwatch starts on the first frame, so CurrentTime stays zero until the second
 * frame begins. CurrentTime is fixed for the rest of each frame, so all reads within one frame
 * agree.
 */
using System;
using System.Diagnostics;
using SeldaVik.API;
using SeldaVik.Core;

namespace SeldaVik.Runtime.Timing
{
    public class DefaultClock : IClock
    {
        private readonly IFlareContext context;
        private Stopwatch stopwatch;
        private TimeSpan currentTime;

        public DefaultClock(IFlareContext flareContext)
        {
            if (flareContext == null) throw new ArgumentNullException("flareContext");
            this.context = flareContext;
            this.context.OnBeginFrame += FrameBegin;
            this.currentTime = TimeSpan.Zero;
        }

        private void FrameBegin(object sender, EventArgs e)
        {
            if (stopwatch == null)
            {
                stopwatch = Stopwatch.StartNew();
            }
            else
            {
                currentTime = stopwatch.Elapsed;
            }
        }

        public TimeSpan CurrentTime
        {
            get { return this.currentTime; }
        }
    }
}
