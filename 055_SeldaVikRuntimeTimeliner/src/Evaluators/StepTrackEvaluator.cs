/*
 * Samples a StepTrack by holding a keyframe's value until the next keyframe, and pushes it to a
 * node property through a setter delegate. GetValue first maps the time through the track's play
 * mode; GetValue2 skips that mapping, and Update uses GetValue2, so playback samples the raw time.
 * Both return the configured default for an empty track or for a time in no keyframe pair, and
 * return the track's edge value when it reports one. Dispose runs the supplied action at most
 * once.
 */
using SharpDX;
using System;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
    public class StepTrackEvaluator<TValue> : ITrackEvaluator, ITrackEvaluator<TValue>
    {
        private readonly NodeProperty nodeProperty;
        /// <summary>
        /// Fallback value for an empty track and for times outside every keyframe pair.
        /// </summary>
        private TValue defaultValue;
        private readonly StepTrack<TValue> track;
        private readonly Action<TValue> updateAction;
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

        public StepTrackEvaluator(StepTrack<TValue> track, NodeProperty nodeProperty, Action<TValue> setValueAction, TValue defaultValue, Action disposeAction)
        {
            this.nodeProperty = nodeProperty;
            this.track = track;
            this.defaultValue = defaultValue;
            this.updateAction = setValueAction;
            this.disposeAction = disposeAction;
        }

        public void Update(float time)
        {
            // A null setter turns Update into a no-op.
            if (updateAction == null)
                return;

            // An empty track leaves the property at its last value rather than pushing the
            // default.
            if (track.KeyFrames.Count == 0)
                return;

            // Uses GetValue2, so the play mode passed here has no effect on the sampled time.
            var value = GetValue2(time, PlayMode.Once);
            updateAction(value);
        }

        public TValue GetValue2(float time, PlayMode playMode)
        {
            TValue v = defaultValue;
            if (track.KeyFrames.Count == 0)
                return v;

            var edge = track.CheckEdgeCase(time);
            if (edge != null)
            {
                return edge.Value;
            }
            return SequentialSeek(time);
        }

        public TValue GetValue(float time, PlayMode playMode)
        {
            TValue v = defaultValue;
            if (track.KeyFrames.Count == 0)
                return v;

            time = track.GetSamplingTime(time, playMode);

            var edge = track.CheckEdgeCase(time);
            if (edge != null)
            {
                return edge.Value;
            }

            return SequentialSeek(time);
        }

        private TValue SequentialSeek(float time)
        {
            var keyframes = track.KeyFrames;
            // Returns the start key of the first pair containing the time: keys at 0 (A), 1 (B), 2
            // (C) give B for time 1.5, but A for exactly 1, because the pair 0 to 1 matches first.
            for (int j = 0; j < keyframes.Count - 1; j++)
            {
                var kfStart = keyframes[j];
                var kfEnd = keyframes[j + 1];
                //check if current time is between the two keyframe pair
                if (time >= kfStart.Time && time <= kfEnd.Time)
                {
                    return kfStart.Value;
                }
            }
            // Reached when no pair contains the time.
            return defaultValue;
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
