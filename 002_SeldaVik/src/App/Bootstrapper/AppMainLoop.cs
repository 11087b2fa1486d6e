/*
 * Drives one frame of the player. Begin opens the frame and stamps it with the time elapsed since
 * this object was built. Evaluate advances the timeline and then the main graph. End closes the
 * frame. StartTimeline starts playback separately from this per-frame cycle.
 */
using SeldaVik.Core.Application;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using System.Diagnostics;

namespace SeldaVik.App.Bootstrapper
{
    public class AppMainLoop
    {
        private readonly FlareApplicationContext
            applicationContext;
        private readonly MainGraph mainGraph;
        private readonly TimelineManagerBase
            timelineManager;
        /// <summary>
        /// The stopwatch starts when the object is constructed, so frame time counts from then, not
        /// from StartTimeline.
        /// </summary>
        Stopwatch sw = Stopwatch.StartNew();

        public AppMainLoop(FlareApplicationContext applicationContext,
             TimelineManagerBase timelineManager,
            MainGraph mainGraph)
        {
            this.applicationContext
                = applicationContext;
            this.timelineManager
                = timelineManager;
            this.mainGraph = mainGraph;
        }
        public void StartTimeline()
        {
            timelineManager.Player.Play();
        }
        public void Begin()
        {
            applicationContext.BeginFrame();

            applicationContext.Time = sw.Elapsed;
            applicationContext.TimeSet();
        }
        public void Evaluate()
        {
            // The timeline is evaluated before the graph within the same frame.
            timelineManager.Evaluate();
            try
            {
                mainGraph.Evaluate();
            }
            catch
            { }

            // Quits the Windows Forms message loop once playback passes 260 seconds of timeline
            // time, which is not wall-clock time.
            if (timelineManager.Player.CurrentTime.TotalSeconds > 260d)
                System.Windows.Forms.Application.Exit();
        }
        public void End()
        {
            applicationContext.EndFrame();
        }
    }
}
