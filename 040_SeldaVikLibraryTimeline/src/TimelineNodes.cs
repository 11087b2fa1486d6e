/*
 * Thin operators over the timeline player for reading play state and time, seeking, pausing at a
 * set time, controlling play and stop, and setting the manager's thread count.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    public class TimelineNodes
    {
        private readonly TimelineManagerBase timeline;

        public TimelineNodes(TimelineManagerBase timeline)
        {
            if (timeline == null) throw new ArgumentNullException("timeline");
            this.timeline = timeline;
        }

        [OperatorAttribute(false)]
        [Metadata("flt.library.base.timeliner.isplaying", "IsPlaying", "Timeline", SubCategory = "", Author = "jdoe")]
        public bool IsPlaying()
        {
            return timeline.Player.IsPlaying;
        }

        [OperatorAttribute(false)]
        [Metadata("flt.library.base.timeliner.currentTime", "Time", "Timeline", SubCategory = "", Author = "jdoe")]
        public TimeSpan CurrentTime()
        {
            // Under external control, the reported time is the manually set time and not the
            // player's own clock.
            if(timeline.Player.externalControl)
            {
                return timeline.Player.ManualTime;
            } 
            else
            {
                return timeline.Player.CurrentTime;
            }
        }

        [OperatorAttribute(true)]
        [Metadata("flt.library.base.timeliner.seek", "Seek", "Timeline", SubCategory = "", Author = "jdoe")]
        public void Seek(float time, bool doSeek)
        {
            // Seeks only on a call where doSeek is true.
            if (doSeek) timeline.Player.Seek(time);
        }

        [OperatorAttribute(true)]
        [Metadata("flt.library.base.timeliner.playuntil", "PlayUntil", "Timeline", SubCategory = "", Author = "jdoe")]
        public void PlayUntil(float time, bool enabled, bool autoResume)
        {
            if (enabled)
            {
                // The check runs on every enabled call. For example, with time 5, a current time
                // of 5.02 s pauses the player. After a seek back to 3 s with autoResume set, a
                // later call starts play again.
                if ((float)timeline.Player.CurrentTime.TotalSeconds >= time)
                {
                    timeline.Player.Pause();
                }
                else
                {
                    if (autoResume) timeline.Player.Play();
                }
            }
        }

        [OperatorAttribute(true)]
        [Metadata("flt.library.base.timeliner.play", "Play", "Timeline", SubCategory = "", Author = "jdoe")]
        public void Play(bool enabled, bool play, bool stop)
        {
            if (enabled)
            {
                // Play or Pause is called only when the requested state differs from the current
                // one, so repeating the same input does not call them again.
                if (timeline.Player.IsPlaying != play)
                {
                    if (play) timeline.Player.Play();
                    else timeline.Player.Pause();
                }

                // Stop runs after the play handling, so play and stop both true on one call leave
                // the player stopped.
                if (stop) timeline.Player.Stop();
            }
        }

        [OperatorAttribute(true)]
        [FlowControl("Apply")]
        [Metadata("flt.library.base.timeliner.threadcount", "SetThreadCount", "Timeline", SubCategory = "", Author = "jdoe")]
        public void SetThreadCount(int threadCount = 1)
        {
            // Writes the value on every call with no range check.
            timeline.ThreadCount = threadCount;
        }
    }
}
