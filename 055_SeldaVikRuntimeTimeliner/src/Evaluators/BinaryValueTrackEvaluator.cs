/*
 * Turns a track's keys into values of T. Update samples with PlayMode.Once and writes the result
 * into the parameter, while GetValue takes any play mode and only returns the value. GetValue maps
 * the time through the track, returns the track's edge value when it gives one, and otherwise
 * interpolates between the first pair of neighbouring keys that encloses the time.
 */
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner.Interpolation;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
    /// <summary>
    /// Samples a Track between its two keys around the time with the interpolator of its type,
    /// and writes the result into the node parameter.
    /// </summary>
    public class BinaryValueTrackEvaluator<T> : ITrackEvaluator, ITrackEvaluator<T>
    {
        private readonly Track<T> track;
        private readonly INode node;
        private readonly INodeParameter<T> parameter;
        private readonly IValueInterpolator<T> interpolator;

        public BinaryValueTrackEvaluator(Track<T> track, INode node, INodeParameter<T> parameter, IValueInterpolator<T> interpolator)
        {
            this.track = track;
            this.node = node;
            this.parameter = parameter;
            this.interpolator = interpolator;
        }

        public ITrack Track => track;

        public INode Node => node;

        public INodeParameter Parameter => parameter;

        /// <summary>
        /// An empty track leaves the parameter as it is.
        /// </summary>
        public void Update(float time)
        {
            if (track.KeyFrames.Count == 0)
                return;

            parameter.Value = GetValue(time, PlayMode.Once);
        }

        public T GetValue(float time, PlayMode playMode)
        {
            if (track.KeyFrames.Count == 0)
                return interpolator.Default;

            time = track.GetSamplingTime(time, playMode);

            var edge = track.CheckEdgeCase(time);
            if (edge != null)
            {
                return edge.Value;
            }

            var keyframes = track.KeyFrames;
            // Pairs are tested in list order and the first match wins, so with keys at 0, 1 and 3
            // a time of 2 falls in the pair (1, 3), while a time of exactly 1 takes the earlier
            // pair (0, 1).
            for (int j = 0; j < keyframes.Count - 1; j++)
            {
                if (time >= keyframes[j].Time && time <= keyframes[j + 1].Time)
                {
                    return interpolator.Interpolate(time, keyframes[j], keyframes[j + 1]);
                }
            }
            // Reached when no adjacent pair of keys encloses the sampled time.
            return interpolator.Default;
        }
    }
}
