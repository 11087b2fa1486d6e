using System;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Runtime.Timeliner.Evaluators
{
    /// <summary>
    /// Samples every channel of a CompositeTrack and joins the channel values into one value, for
    /// example X, Y and Z into a Vector3.
    /// </summary>
    public class CompositeTrackEvaluator<T> : ITrackEvaluator, ITrackEvaluator<T>
    {
        private readonly CompositeTrack track;
        private readonly FloatBezierTrackEvaluator[] channels;
        private readonly NodeProperty nodeProperty;
        private readonly Func<float[], T> join;
        private readonly Action<T> updateAction;

        public CompositeTrackEvaluator(CompositeTrack track, FloatBezierTrackEvaluator[] channels, NodeProperty nodeProperty, Func<float[], T> join, Action<T> setValueAction)
        {
            this.track = track;
            this.channels = channels;
            this.nodeProperty = nodeProperty;
            this.join = join;
            this.updateAction = setValueAction;
        }

        public ITrack Track => track;

        public INode Node => nodeProperty.Node;

        public INodeParameter Parameter => nodeProperty.Parameter;

        /// <summary>
        /// Does nothing while no channel has a key.
        /// </summary>
        public void Update(float time)
        {
            if (updateAction == null || track.RawKeyFrames.Count == 0)
                return;

            updateAction(GetValue(time, PlayMode.Once));
        }

        public T GetValue(float time, PlayMode playMode)
        {
            return join(channels.Select(c => c.GetValue(time, playMode)).ToArray());
        }
    }
}
