/*
 * Checks that TimelineManager.FindTrack finds a track by group name and then by track name,
 * returning null when either name is missing. It also checks that FindEvaluator returns null for a
 * track that has no evaluator.
 */
using System;
using SeldaVik.Core.Model.Timeliner;
using SeldaVik.Runtime.Timeliner;
using Xunit;

namespace SeldaVik.Tests.Nodes
{
    public class TimelineManagerTests
    {
        [Fact]
        public void FindTrackTakesTheGroupThenTheTrackByName()
        {
            var timeline = new Timeline();
            var manager = new TimelineManager(timeline);
            var scene = timeline.AddGroup(Guid.NewGuid, () => "Scene");
            var other = timeline.AddGroup(Guid.NewGuid, () => "Other");
            var wanted = new Track<float>(() => scene.GroupId, Guid.NewGuid, "Value", () => "Fade");
            // A track named Fade in another group shows that the group name must match as well.
            other.AddTrack(new Track<float>(() => other.GroupId, Guid.NewGuid, "Value", () => "Fade"));
            // Move is added before the wanted track, so the search has to go past the first track
            // of the group.
            scene.AddTrack(new Track<float>(() => scene.GroupId, Guid.NewGuid, "Value", () => "Move"));
            scene.AddTrack(wanted);

            Assert.Same(wanted, manager.FindTrack("Scene", "Fade"));
            Assert.Null(manager.FindTrack("Scene", "Spin"));
            Assert.Null(manager.FindTrack("None", "Fade"));
            // The track has no evaluator: none is found.
            Assert.Null(manager.FindEvaluator<float>("Scene", "Fade"));
        }
    }
}
