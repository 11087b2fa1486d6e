using System;
using System.Diagnostics;

namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// The play head of a timeline. While playing, the time runs with the wall clock from where it
    /// was started or sought to. With externalControl set, the time is taken from ManualTime
    /// instead (audio, MIDI or OSC clocks). The time is stamped once a frame by Update.
    /// </summary>
    public class TimelinePlayer
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        private TimeSpan startTime;
        private TimeSpan currentTime;

        public bool externalControl;

        public event EventHandler PlayStatusChanged;

        /// <summary>
        /// The time set by an outside clock, used while externalControl is set.
        /// </summary>
        public TimeSpan ManualTime { get; set; }

        public bool IsPlaying
        {
            get { return stopwatch.IsRunning; }
        }

        public TimeSpan CurrentTime
        {
            get { return currentTime; }
        }

        public void Play()
        {
            if (!stopwatch.IsRunning)
            {
                stopwatch.Start();
                RaisePlayStatusChanged();
            }
        }

        public void Pause()
        {
            if (stopwatch.IsRunning)
            {
                stopwatch.Stop();
                RaisePlayStatusChanged();
            }
        }

        public void TogglePlay()
        {
            if (IsPlaying) Pause();
            else Play();
        }

        /// <summary>
        /// Pauses and rewinds to 0.
        /// </summary>
        public void Stop()
        {
            Pause();
            DirectSeek(0);
        }

        /// <summary>
        /// Moves the play head to a time in seconds; playback goes on from there.
        /// </summary>
        public void Seek(float time)
        {
            startTime = TimeSpan.FromSeconds(time);
            if (stopwatch.IsRunning) stopwatch.Restart();
            else stopwatch.Reset();
            Invalidate();
        }

        /// <summary>
        /// Seeks as Seek does (which already takes the new time at once).
        /// </summary>
        public void DirectSeek(float time)
        {
            Seek(time);
        }

        /// <summary>
        /// Stamps the current time now.
        /// </summary>
        public void Invalidate()
        {
            currentTime = externalControl ? ManualTime : startTime + stopwatch.Elapsed;
        }

        /// <summary>
        /// Called once a frame before the tracks are evaluated.
        /// </summary>
        public void Update()
        {
            Invalidate();
        }

        private void RaisePlayStatusChanged()
        {
            if (PlayStatusChanged != null)
            {
                PlayStatusChanged(this, new EventArgs());
            }
        }
    }
}
