/*
 * Drives the timeline from the application's frame events. Each frame start moves the key handler
 * to the first collected control, auto-starts playback once if configured, and evaluates the
 * timeline. Each frame end requests quit once playback time passes the configured limit.
 */
using SeldaVik.Core.Application;
using SeldaVik.Core.Input;
using SeldaVik.Core.Services;
using SeldaVik.Runtime.Timeliner;
using System;

namespace SeldaVik.Player.Composition.Services
{
    [ApplicationService("Timeline service")]
    public class PlayTimelineService
    {
        private readonly ApplicationQuitRequest quitRequest;
        private readonly TimelineManagerBase timelineManager;
        private readonly FlareApplicationContext applicationContext;
        private readonly OutputWindowCollector windowCollector;
        /// <summary>
        /// Cleared only inside the AutoStartTimeline check, so the auto-start runs at most once.
        /// </summary>
        private bool firstFrame = true;

        public PlayTimelineService(FlareApplicationContext applicationContext,
            TimelineManagerBase timelineManager,
            ApplicationQuitRequest quitRequest,
            OutputWindowCollector windowCollector)
        {
            this.applicationContext = applicationContext;
            this.timelineManager = timelineManager;
            this.quitRequest = quitRequest;
            this.windowCollector = windowCollector;

            applicationContext.OnBeginFrame += ApplicationContext_OnBeginFrame;
            applicationContext.OnEndFrame += ApplicationContext_OnEndFrame;
        }

        private FlareControl currentControl = null;

        private void CurrentControl_KeyDown(object sender, KeyStateEventArgs e)
        {
            if (e.Key == InputKey.Space)
            {
                timelineManager.Player.TogglePlay();
            }

            if (e.Key == InputKey.Return)
            {
                timelineManager.Player.DirectSeek(0);
            }
        }

        private void ApplicationContext_OnEndFrame(object sender, EventArgs e)
        {
            if (PlayerConfiguration.AutoQuit)
            {
                // The comparison is strict: with AutoQuitTime 60, exactly 60.0 seconds does not
                // quit, but 60.016 does, and the request repeats on every later frame.
                if (timelineManager.Player.CurrentTime.TotalSeconds > PlayerConfiguration.AutoQuitTime)
                {
                    this.quitRequest.RequestQuit();
                }
            }
        }

        private void ApplicationContext_OnBeginFrame(object sender, EventArgs e)
        {
            // Unsubscribing from the old control before subscribing to the new one keeps exactly
            // one KeyDown subscription, so a key is never handled twice.
            if (currentControl != windowCollector.AllControls[0])
            {
                if (currentControl != null)
                {
                    currentControl.KeyDown -= CurrentControl_KeyDown;
                }

                currentControl = windowCollector.AllControls[0];

                if (currentControl != null)
                {
                    currentControl.KeyDown += CurrentControl_KeyDown;
                }
            }

            if (PlayerConfiguration.AutoStartTimeline && firstFrame)
            {
                if (!timelineManager.Player.IsPlaying)
                {
                    timelineManager.Player.Play();
                }

                firstFrame = false;
            }

            // Runs every frame after the auto-start check, whether or not the player is playing.
            timelineManager.Evaluate();
        }
    }
}
