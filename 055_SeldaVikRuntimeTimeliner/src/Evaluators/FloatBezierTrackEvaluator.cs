/*
 * Samples a FloatBezierTrack at a given time and pushes the float result to a node property
 * through a setter delegate. GetValue maps the time through the track's play mode, returns the
 * track's edge-case value when there is one, and otherwise scans consecutive keyframe pairs for
 * the segment holding the time and evaluates the cubic Bezier made from the two keyframes and
 * their absolute handles. Update always samples with PlayMode.Once. Dispose runs the supplied
 * dispose action at most once.
 */
using SeldaVik.Core.Maths;
using SharpDX;
using System;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
    public class FloatBezierTrackEvaluator : ITrackEvaluator, ITrackEvaluator<float>
    {
        private readonly NodeProperty nodeProperty;
        private readonly FloatBezierTrack track;
        private readonly Action<float> updateAction;
        private Action disposeAction;

        public ITrack Track
        {
            get { return track; }
        }

        public NodeProperty Property
        {
            get { return nodeProperty; }
        }

        public SeldaVik.Runtime.Graph.INode Node => nodeProperty.Node;

        public SeldaVik.API.INodeParameter Parameter => nodeProperty.Parameter;

        public FloatBezierTrackEvaluator(FloatBezierTrack track, NodeProperty nodeProperty, Action<float> setValueAction, Action disposeAction)
        {
            this.nodeProperty = nodeProperty;
            this.track = track;
            this.updateAction = setValueAction;
            this.disposeAction = disposeAction;
        }

        public void Update(float time)
        {
            // A null setter, as NodeProperty returns for an unknown target, turns Update into a
            // no-op.
            if (updateAction == null)
                return;

            // An empty track leaves the property at its last value instead of forcing zero.
            if (track.KeyFrames.Count == 0)
                return;

            var value = GetValue(time, PlayMode.Once);
            updateAction(value);
        }

        public float GetValue(float time, PlayMode playMode)
        {
            // Zero is what an empty track yields.
            var v = 0f;
            if (track.KeyFrames.Count == 0)
                return v;

            time = track.GetSamplingTime(time, playMode);

            // A non-null edge value short-circuits the segment search.
            var edge = track.CheckEdgeCase(time);
            if (edge != null)
            {
                return edge.Value;
            }

            return SequentialSeek(time);
        }

        private float SequentialSeek(float time)
        {
            var keyframes = track.KeyFrames;
            // Linear scan over pairs; a time equal to a shared keyframe time matches the earlier
            // pair first, since the loop returns on the first match.
            for (int j = 0; j < keyframes.Count - 1; j++)
            {
                var kfStart = keyframes[j];
                var kfEnd = keyframes[j + 1];

                if (time >= kfStart.Time && time <= kfEnd.Time)
                {
                    // With NoInterpolation the start value holds over the whole segment up to the
                    // next keyframe.
                    if (kfStart.NoInterpolation)
                        return kfStart.Value;

                    // Normalised position within the segment: keys at 2 and 4 and time 3 give t =
                    // 0.5.
                    var t = (time - kfStart.Time) / (kfEnd.Time - kfStart.Time);

                    var p0 = new Vector2(kfStart.Time, kfStart.Value);
                    var p1 = new Vector2(kfStart.RightHandleAbsoluteTime, kfStart.RightHandleAbsoluteValue);
                    var p2 = new Vector2(kfEnd.LeftHandleAbsoluteTime, kfEnd.LeftHandleAbsoluteValue);
                    var p3 = new Vector2(kfEnd.Time, kfEnd.Value);

                    // t is used as the curve parameter and the Y of the resulting point is the
                    // sampled value.
                    return MathUtils.EvaluateBezier(t, p0, p1, p2, p3).Y;
                }
            }
            // Reached when no pair contains the time.
            return 0;
        }

        public void Dispose()
        {
            if (disposeAction != null)
            {
                disposeAction();
            }
            // Clearing the action makes a second Dispose call do nothing.
            disposeAction = null;
        }
    }
}
