/*
 * Exercises the timeliner runtime: keyframe interpolation and easing, sampling-time wrapping per
 * play mode, Bezier and step tracks, and the player's clock. It also covers the manager writing a
 * track value into a node parameter, and the timeline's rulers and groups. FloatTrack builds a
 * float track from alternating time and value arguments. One test composes the application
 * container to get a real node and timeline manager.
 */
using System;
using System.Linq;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Interpolation;
using Autofac;
using SeldaVik.API;
using SeldaVik.Core.Application;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using Xunit;

namespace SeldaVik.Tests.Timeliner
{
    public class TimelinePlaybackTests
    {
        static Track<float> FloatTrack(params float[] timeValues)
        {
            // The group id is empty and each track gets a fresh id; no test here depends on
            // either.
            var track = new Track<float>(() => Guid.Empty, Guid.NewGuid, "Value", () => "Track");
            // Arguments are read as time, value pairs, so an odd count runs past the end on the
            // last pair.
            for (int i = 0; i < timeValues.Length; i += 2)
                track.AddKeyFrame(timeValues[i], timeValues[i + 1]);
            return track;
        }

        [Fact]
        public void FloatTrackIsInterpolatedBetweenTwoKeysByTheLeftKeysEasing()
        {
            // The keys are given at times 2 then 0 but come back sorted, so k[0] is the key at
            // time 0.
            var track = FloatTrack(2, 10, 0, 0);
            var k = track.KeyFrames;
            Assert.Equal(0f, k[0].Time);
            // Linear interpolation at t = 1, halfway between (0, 0) and (2, 10), gives 5.
            Assert.Equal(5f, new FloatInterpolator().Interpolate(1, k[0], k[1]), 4);

            k[0].Interpolation = KeyframeInterpolation.Quadratic;
            // Quadratic ease-in at the halfway point gives 10 * 0.5² = 2.5, and easing out mirrors
            // that to 10 - 2.5 = 7.5.
            Assert.Equal(2.5f, new FloatInterpolator().Interpolate(1, k[0], k[1]), 4);
            k[0].EaseMode = KeyFrameEaseMode.Out;
            Assert.Equal(7.5f, new FloatInterpolator().Interpolate(1, k[0], k[1]), 4);
            k[0].Interpolation = KeyframeInterpolation.PreviousValue;
            // PreviousValue holds the left key's 0 until the next key, even at t = 1.9.
            Assert.Equal(0f, new FloatInterpolator().Interpolate(1.9f, k[0], k[1]));
        }

        [Fact]
        public void ManagerEvaluateWritesTheTrackValueAtPlayerTimeIntoTheParameter()
        {
            using (var container = SeldaVik.Tests.Core.ProjectLoadTests.Compose())
            {
                // The composed container's node lister supplies the test.source node, whose float
                // Value parameter is the one animated.
                container.Resolve<IGlobalNodeLister>().TryFindBySystemName("test.source", out var meta);
                var root = (IInternalPatch)container.Resolve<Project>().MainGraph.RootPatch;
                var node = (Node)root.CreateNode(null, new NodeCreationArgs("S", 0, 0), new NodeInstanceCreationArguments(meta));
                var value = (INodeParameter<float>)node.NodeContainer.GetParameter("Value");

                var tm = container.Resolve<TimelineManagerBase>();
                var track = (Track<float>)tm.RegisterTrack(node, value, false);
                // Registering the same parameter again returns the existing track instead of
                // creating a second one.
                Assert.Same(track, tm.RegisterTrack(node, value, true));
                track.AddKeyFrame(0, 0);
                track.AddKeyFrame(2, 10);

                // Seeking to 1 s, between the value 0 at 0 s and 10 at 2 s, should write 5 into
                // the parameter.
                tm.Player.Seek(1);
                tm.Evaluate();
                Assert.Equal(5f, value.Value, 4);
            }
        }

        [Fact]
        public void PlayerTimeFollowsSeekAndExternalClock()
        {
            var player = new TimelinePlayer();
            player.Seek(3);
            player.Update();
            Assert.False(player.IsPlaying);
            // Seek moves the time without starting playback.
            Assert.Equal(3.0, player.CurrentTime.TotalSeconds, 3);

            // With external control on, Update takes ManualTime as the current time.
            player.externalControl = true;
            player.ManualTime = TimeSpan.FromSeconds(42);
            player.Update();
            Assert.Equal(42.0, player.CurrentTime.TotalSeconds, 3);

            player.externalControl = false;
            player.Play();
            // Stop after Play ends playback and resets the time to zero.
            player.Stop();
            player.Update();
            Assert.False(player.IsPlaying);
            Assert.Equal(TimeSpan.Zero, player.CurrentTime);
        }

        /// <summary>
        /// Worked through the range 1 to 4: Once leaves 5 as it is. Loop maps 5 to 1 + (4 mod 3) =
        /// 2, and -1 to 2 as well. PingPong at 5 is 1 past the end, giving 4 - 1 = 3, and at 7 it
        /// has made a full round trip plus 0, giving 1.
        /// </summary>
        [Theory]
        [InlineData(PlayMode.Once, 5f, 5f)]
        [InlineData(PlayMode.Loop, 5f, 2f)]
        [InlineData(PlayMode.Loop, -1f, 2f)]
        [InlineData(PlayMode.PingPong, 5f, 3f)]
        [InlineData(PlayMode.PingPong, 7f, 1f)]
        public void SamplingTimeWrapsIntoTheKeyedRange(PlayMode mode, float time, float expected)
        {
            // Keys from 1 to 4: a 3 s range.
            Assert.Equal(expected, FloatTrack(1, 0, 4, 1).GetSamplingTime(time, mode), 4);
        }

        [Fact]
        public void KeyAddedInsideABezierSegmentLiesOnTheCurve()
        {
            var track = new FloatBezierTrack(() => Guid.Empty, Guid.NewGuid, "Value", () => "Track");
            track.AddKeyFrame(0, 0);
            track.AddKeyFrame(4, 4);
            // The value 123 passed here is not kept; the new key takes the curve's value at time
            // 1.
            var key = track.AddKeyFrame(1, 123);

            // The ends are joined by a straight segment, so the split point at t = 1 has value 1.
            Assert.Equal(new[] { 0f, 1f, 4f }, track.KeyFrames.Select(k => k.Time));
            Assert.Equal(1f, key.Value, 4);
        }

        [Fact]
        public void KeyAddedAtTheFirstKeysTimeIsKept()
        {
            var track = new FloatBezierTrack(() => Guid.Empty, Guid.NewGuid, "Value", () => "Track");
            track.AddKeyFrame(2, 0);
            // A key added at the same time as the first key is kept alongside it instead of
            // replacing it.
            track.AddKeyFrame(2, 5);
            Assert.Equal(2, track.KeyFrames.Count);
        }

        [Fact]
        public void BezierKeyCloneAndAliasKeepItsInterpolationAndEaseMode()
        {
            var key = new FloatBezierKeyframe(1, 2, new FloatBezierKnot(-1, 0), new FloatBezierKnot(1, 0))
            {
                Interpolation = KeyframeInterpolation.Cubic,
                EaseMode = KeyFrameEaseMode.Out
            };
            // Both Clone and CloneAlias must carry the Cubic interpolation and the Out ease mode.
            foreach (var clone in new[] { key.Clone(), key.CloneAlias() })
            {
                Assert.Equal(KeyframeInterpolation.Cubic, clone.Interpolation);
                Assert.Equal(KeyFrameEaseMode.Out, clone.EaseMode);
            }
        }

        [Fact]
        public void StepTrackHoldsEachValueUntilTheNextKey()
        {
            var track = new StepTrack<string>(() => Guid.Empty, Guid.NewGuid, "Value", () => "Track");
            // An empty step track has no evaluator until its first key is added.
            Assert.Null(track.StepEvaluator);
            track.AddKeyFrame(2, "b");
            track.AddKeyFrame(0, "a");
            var steps = track.StepEvaluator;
            // Keys added out of order are sorted, so 1.5 falls in the step of "a" at 0 and 2.5 in
            // the step of "b" at 2.
            Assert.Equal(0, steps.FindIndex(1.5f));
            Assert.Equal(1, steps.FindIndex(2.5f));
        }

        [Fact]
        public void TimelineKeepsRulersInOrderAndFindsTracksOfAllGroups()
        {
            var timeline = new Timeline();
            timeline.AddRuler(5);
            timeline.AddRuler(1);
            timeline.AddRuler(3);
            // Rulers added as 5, 1 and 3 are kept sorted by time.
            Assert.Equal(new[] { 1f, 3f, 5f }, timeline.Rulers.Select(r => r.Time));

            var id = Guid.NewGuid();
            timeline.AddGroup(Guid.NewGuid, () => "A");
            var b = timeline.AddGroup(Guid.NewGuid, () => "B");
            b.AddTrack(new Track<int>(() => b.GroupId, () => id, "P", () => "T"));
            // FindTrackById searches every group, and this track lives in the second group, B.
            Assert.Equal("T", timeline.FindTrackById(id).Name);

            // Clear empties both the groups and the rulers.
            timeline.Clear();
            Assert.Empty(timeline.Groups);
            Assert.Empty(timeline.Rulers);
        }
    }
}
