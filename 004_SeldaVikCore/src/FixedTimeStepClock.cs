/*
 * Declares a clock contract and a clock that moves forward only when NextFrame is called, by a
 * constant step derived from a frame rate.
 */
using System;

namespace SeldaVik.Core
{
    public interface IClock2
    {
        TimeSpan CurrentTime { get; }
        TimeSpan Elapsed { get; }

        void Stop();
        void Play();
        void Pause();
    }

    public sealed class FixedTimeStepClock : IClock2
    {
        private TimeSpan frameStep;
        private TimeSpan currentTime;

        public FixedTimeStepClock(float frameRate)
        {
            // At a frame rate of 60 the step is 1/60 second, about 16.67 ms.
            this.frameStep = TimeSpan.FromSeconds((1f / frameRate));
            this.currentTime = TimeSpan.Zero;
        }

        public TimeSpan CurrentTime => currentTime;

        /// <summary>
        /// Elapsed is always the fixed step, not the time since the last call.
        /// </summary>
        public TimeSpan Elapsed => frameStep;

        public void NextFrame()
        {
            currentTime += frameStep;
        }

        /// <summary>
        /// Play and Pause change nothing; only NextFrame and Stop change the current time.
        /// </summary>
        public void Pause()
        {
        }

        public void Play()
        {
        }

        public void Stop()
        {
            currentTime = TimeSpan.Zero;
        }
    }
}
