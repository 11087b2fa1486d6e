/*
 * Measures per-frame timings by hooking the context's begin-frame and end-evaluate events to one
 * Stopwatch, which restarts at the start of each frame. GetTimings returns the last recorded
 * evaluate span, frame span and a frames-per-second figure. Dispose detaches both handlers.
 */
using System;
using System.Diagnostics;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Context
{
    [ServiceImporter]
    public class Timings : IDisposable
    {
        private readonly IFlareContext flareContext;
        private readonly Stopwatch sw = Stopwatch.StartNew();
        private TimeSpan lastFrameTime, lastEvaluateTime;

        public Timings(IFlareContext flareContext)
        {
            this.flareContext = flareContext;
            this.flareContext.OnBeginFrame += OnBeginFrame;
            this.flareContext.OnEndEvaluate += OnEndEvaluate;
        }

        private void OnBeginFrame(object sender, EventArgs e)
        {
            // Read before the restart: the span since the previous frame began, or since
            // construction on the first frame, becomes the frame time.
            lastFrameTime = sw.Elapsed;
            sw.Restart();
        }
        
        private void OnEndEvaluate(object sender, EventArgs e)
        {
            // Measured from the restart in OnBeginFrame, so this is the time from frame start to
            // the end of evaluation.
            lastEvaluateTime = sw.Elapsed;
        }

        public void Dispose()
        {
            flareContext.OnBeginFrame -= OnBeginFrame;
            flareContext.OnEndEvaluate -= OnEndEvaluate;
        }
        
        [Metadata("flt.library.base.flareContext.timing", "Timings", "System",
            SubCategory = "Context",
            Author = @"Seldavik",
            Help = "Gets timings info from flare")]
        [Operator(false)]
        public void GetTimings(out TimeSpan evaluateTime, out TimeSpan frameTime, out float framesPerSecond)
        {
            evaluateTime = lastEvaluateTime;
            frameTime = lastFrameTime;
            // E.g. a 16.667 ms frame gives about 60. Before any frame has begun the span is zero,
            // and the float division yields infinity.
            framesPerSecond = 1000 / (float)lastFrameTime.TotalMilliseconds;
        }
    }
}
