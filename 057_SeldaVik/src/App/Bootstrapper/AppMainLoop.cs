/*
 * Runs one rendered frame in three calls that the caller makes in order. Begin opens the frame on
 * the application context and stamps it with the time elapsed since this object was created.
 * Evaluate advances the timeline and then the main graph. End closes the frame, and StartTimeline
 * starts playback before the first frame.
 */
using System.Diagnostics;
using System.Windows.Forms;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Diagnostics;
using SeldaVik.DX11;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.App.Bootstrapper
{
    public class AppMainLoop
    {
        private readonly FlareApplicationContext applicationContext;
        private readonly MainGraph mainGraph;
        private readonly TimelineManagerBase timelineManager;
        /// <summary>
        /// Started at construction, so frame time counts from when the loop was built, not from
        /// when the timeline starts playing.
        /// </summary>
        private Stopwatch sw = Stopwatch.StartNew();

        public AppMainLoop(FlareApplicationContext applicationContext,
            TimelineManagerBase timelineManager,
            MainGraph mainGraph)
        {
            
            this.applicationContext = applicationContext;
            this.timelineManager = timelineManager;
            this.mainGraph = mainGraph;
        }

        public void StartTimeline()
        {
        
                this.timelineManager.Player.Play();
        }

        public void Begin()
        {

                this.applicationContext.BeginFrame();

                this.applicationContext.Time = sw.Elapsed;
                this.applicationContext.TimeSet();

   
        }

        public void Evaluate()
        {
            
                this.timelineManager.Evaluate();

                // Any exception from the graph is discarded, so the frame still reaches the exit
                // check and End.
                try
                {
                    this.mainGraph.Evaluate();
                }
                catch
                {
                }

                // Compares the player's position, not the stopwatch: at 222.5 seconds the
                // application exits, while at exactly 222 it keeps running.
                if (timelineManager.Player.CurrentTime.TotalSeconds > 222)
                    Application.Exit();
        }

        public void End()
        {

                this.applicationContext.EndFrame();

   
        }
    }
}
