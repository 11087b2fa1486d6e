/*
 * Splits each frame into three calls on shared singletons: Begin opens a frame on the application
 * context and stamps it with the stopwatch's elapsed time, Evaluate advances the timeline and then
 * the main graph, and End closes the frame and presents it.
 */
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using System.Diagnostics;
using System.Windows.Forms;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace SeldaVik.App.Bootstrapper
{
    public class AppMainLoop
    {
        private readonly FlareApplicationContext applicationContext;
        private readonly MainGraph mainGraph;
        private readonly TimelineManagerBase timelineManager;
        private readonly ApplicationPresenter presenter;

        /// <summary>
        /// Started when the loop is constructed, so frame time counts from creation, not from
        /// StartTimeline.
        /// </summary>
        private Stopwatch sw = Stopwatch.StartNew();

        public AppMainLoop(FlareApplicationContext applicationContext,
            TimelineManagerBase timelineManager,
            MainGraph mainGraph,
            ApplicationPresenter presenter)
        {
            this.presenter = presenter;
            this.applicationContext = applicationContext;
            this.timelineManager = timelineManager;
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
            timelineManager.Evaluate();


            // Any exception from the graph is caught and dropped, so the exit check below still
            // runs.
            try
            {
                mainGraph.Evaluate();
            }
            catch
            {

            }

            // Exits once timeline time passes 260 seconds; a time of exactly 260.0 does not exit.
            if (timelineManager.Player.CurrentTime.TotalSeconds > 260)
              Application.Exit();
        }

        public void End()
        {
            applicationContext.EndFrame();
            // The frame's windows are presented once the frame's queued work has run.
            presenter.Present();
        }
    }
}
