/*
 * Checks the timeline nodes against a real clip manager and player. DispatchTrack starts a track
 * when triggered, scales the elapsed application time by its speed and stops after the last key.
 * Its cancel input returns the track to the start, and a dispatcher of the wrong value type
 * reports the result as invalid. The ruler nodes read ruler times by index and seek the player to
 * the next or previous ruler; a seek takes effect only after Player.Update.
 */
using System;
using SeldaVik.Core.Application;
using SeldaVik.Library.Timeline;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Timeliner;
using Xunit;

namespace SeldaVik.Tests.Library
{
    public class TimelineOperatorTests
    {
        [Fact]
        public void DispatchTrackPlaysTheTrackFromZeroAtSpeedUntilItsLastKey()
        {
            var clips = new ClipManagerBase();
            // Guid.NewGuid and the lambdas are passed as factories for the id and the name.
            var group = clips.Timeline.AddGroup(Guid.NewGuid, () => "Group");
            var track = (FloatBezierTrack)clips.AddTrack(group, typeof(float), Guid.NewGuid, () => "Track");
            track.AddKeyFrame(0, 0);
            track.AddKeyFrame(2, 10);
            var context = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
            var dispatch = new DispatchTrack<float>(context, clips);
            bool valid;

            // The trigger at application time 5 s marks the start, so the value returned is the
            // track at time 0.
            context.Time = TimeSpan.FromSeconds(5);
            Assert.Equal(0f, dispatch.Apply(out valid, track, true, false, 0.5f));
            Assert.True(valid);
            // 2 s after the start at half speed is track time 1.
            context.Time = TimeSpan.FromSeconds(7);
            Assert.Equal(5f, dispatch.Apply(out valid, track, false, false, 0.5f), 3);
            // Past the last key it snaps back to time 0 and stops.
            context.Time = TimeSpan.FromSeconds(10);
            Assert.Equal(0f, dispatch.Apply(out valid, track, false, false, 0.5f));
            // Once stopped, the track stays at 0 on later calls that carry no new trigger.
            context.Time = TimeSpan.FromSeconds(11);
            Assert.Equal(0f, dispatch.Apply(out valid, track, false, false, 0.5f));
        }

        [Fact]
        public void DispatchTrackCancelsAndRefusesTracksOfAnotherType()
        {
            var clips = new ClipManagerBase();
            var group = clips.Timeline.AddGroup(Guid.NewGuid, () => "Group");
            var track = (FloatBezierTrack)clips.AddTrack(group, typeof(float), Guid.NewGuid, () => "Track");
            track.AddKeyFrame(0, 1);
            track.AddKeyFrame(4, 9);
            var context = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
            var dispatch = new DispatchTrack<float>(context, clips);
            bool valid;

            dispatch.Apply(out valid, track, true, false, 1);
            context.Time = TimeSpan.FromSeconds(2);
            // At speed 1, 2 s after the trigger is halfway between the keys at 0 and 4, which
            // gives 5, halfway between 1 and 9.
            Assert.Equal(5f, dispatch.Apply(out valid, track, false, false, 1), 3);
            // Cancel puts the track back at time 0, value 1, and at 3 s it still stays there
            // rather than resuming.
            Assert.Equal(1f, dispatch.Apply(out valid, track, false, true, 1));
            context.Time = TimeSpan.FromSeconds(3);
            Assert.Equal(1f, dispatch.Apply(out valid, track, false, false, 1));

            // A DispatchTrack<int> given a float track returns 0 and sets valid to false.
            Assert.Equal(0, new DispatchTrack<int>(context, clips).Apply(out valid, track, true, false, 1));
            Assert.False(valid);
        }

        [Fact]
        public void DispatchTrackOnATrackWithNoKeysGivesTheValueAtZero()
        {
            var clips = new ClipManagerBase();
            var group = clips.Timeline.AddGroup(Guid.NewGuid, () => "Group");
            var track = clips.AddTrack(group, typeof(float), Guid.NewGuid, () => "Track");
            var context = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
            bool valid;

            // With no keys, the value at time 0 is 0 and still counts as valid.
            Assert.Equal(0f, new DispatchTrack<float>(context, clips).Apply(out valid, track, true, false, 1));
            Assert.True(valid);
        }

        [Fact]
        public void RulerOperatorsSeekThePlayerBetweenChapters()
        {
            var manager = new TimelineManagerBase(new SeldaVik.Runtime.Timeliner.Timeline());
            manager.Timeline.AddRuler(8);
            manager.Timeline.AddRuler(3);
            var rulers = new RulerNodes(manager);
            bool valid;
            Assert.Equal(8f, rulers.RulerByIndex(1, out valid));
            // Index 1 reads 8; index 2, past the two rulers, gives 0 with valid false.
            Assert.Equal(0f, rulers.RulerByIndex(2, out valid));
            Assert.False(valid);

            // From time 0 the next chapter is the ruler at 3.
            rulers.NextChapter(true);
            manager.Player.Update();
            Assert.Equal(3.0, manager.Player.CurrentTime.TotalSeconds, 3);
            // The false call comes between the two presses; the second press then moves the player
            // from 3 to the ruler at 8.
            rulers.NextChapter(false);
            rulers.NextChapter(true);
            manager.Player.Update();
            Assert.Equal(8.0, manager.Player.CurrentTime.TotalSeconds, 3);
            // From 8 with epsilon 5.5 both rulers are skipped: before the first one it goes to 0.
            rulers.PreviousChapter(true, 5.5f);
            manager.Player.Update();
            Assert.Equal(0.0, manager.Player.CurrentTime.TotalSeconds, 3);
        }
    }
}
