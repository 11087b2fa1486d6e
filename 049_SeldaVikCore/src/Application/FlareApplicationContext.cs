/*
 * Per-frame host context: it raises begin-frame, time-set, end-evaluate and end-frame events when
 * the host calls the matching methods, runs queued end-frame actions, and keeps the current and
 * previous frame times so Elapsed gives the frame delta. The host decides the call order; nothing
 * here enforces it.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SharpDX;

namespace SeldaVik.Core.Application
{
    public class FlareApplicationContext : IFlareContext
    {
        public event EventHandler OnBeginFrame;
        public event EventHandler OnEndFrame;
        public event EventHandler OnTimeSet;
        public event EventHandler OnEndEvaluate;

        private readonly ActionQueue endFrameActions;
        private readonly ILogger logger;

        private TimeSpan lastTime;
        private TimeSpan currentTime;

        /// <summary>
        /// Cleared by the first Time assignment; the CurrentTime setter leaves it untouched.
        /// </summary>
        private bool firstFrame = true;

        public bool IsTimeExternallyControlled { get; set; }

        public int ClientID { get; set; }

        public Matrix LayoutTransform { get; set; } = Matrix.Identity;

        public FlareApplicationContext(ILogger logger, AppMode mode = AppMode.Standalone)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");

            this.logger = logger;

            endFrameActions = new ActionQueue();

            AppMode = mode;
        }

        public void BeginFrame()
        {
            OnBeginFrame?.Invoke(this, EventArgs.Empty);
        }

        public void EndEvaluate()
        {
            OnEndEvaluate?.Invoke(this, EventArgs.Empty);
        }

        public void TimeSet()
        {
            OnTimeSet?.Invoke(this, EventArgs.Empty);
        }

        public void EndFrame()
        {
            // Queued actions run before OnEndFrame subscribers are notified.
            endFrameActions.Flush();

            OnEndFrame?.Invoke(this, EventArgs.Empty);
        }

        public void RegisterEndFrameAction(Action action)
        {
            endFrameActions.Push(action);
        }

        /// <summary>
        /// Example: Time set to 1 s on the first frame makes both fields 1 s, so Elapsed is zero;
        /// setting Time to 1.5 s next gives Elapsed 0.5 s.
        /// </summary>
        public TimeSpan Elapsed => currentTime - lastTime;

        /// <summary>
        /// The current Time in seconds. Setting it overrides the current Time (e.g. by an outside
        /// clock) and leaves the previous one as it was.
        /// </summary>
        public float CurrentTime
        {
            get { return (float)currentTime.TotalSeconds; }
            set { currentTime = TimeSpan.FromSeconds(value); }
        }

        public AppMode AppMode { get; private set; }

        public UIQuality Quality { get; set; }

        public TimeSpan EvaluationTime { get; set; }

        public TimeSpan Time
        {
            get
            {
                return currentTime;
            }

            set
            {
                // The first assignment sets both fields so the first frame has no delta measured
                // from TimeSpan.Zero; later assignments move the old current time into lastTime.
                if (firstFrame)
                {
                    firstFrame = false;
                    currentTime = value;
                    lastTime = value;
                    return;
                }

                lastTime = currentTime;
                currentTime = value;
            }
        }

        public ILogger LogConsole
        {
            get { return logger; }
        }
    }
}
