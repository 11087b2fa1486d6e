/*
 * Keeps a track of temporal Bezier keys and places their handles through the smoothing delegate
 * given to the constructor. Every Smooth call first stores its scale as SmoothAmount. With at
 * least two keys, it then runs SmoothAt on one key or on all of them between SuspendUpdate and
 * ResumeUpdate, then raises KeyFramesChanged.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;

    /// <summary>
    /// A track of temporal Bezier keyframes. The smooth function writes the handles of the keyframe
    /// it is given from its neighbours, which are null at the ends of an unlooped track.
    /// </summary>
    public class TemporalBezierTrack<TValue> : TrackBase<TemporalBezierKeyframe<TValue>>, ITemporalBezierTrack, ISmoothable
        where TValue : struct
    {
        private readonly TemporalSmoothFunctionDelegate<TValue> smoothFunction;

        public TemporalBezierTrack(Func<Guid> groupId, Func<Guid> trackId, string pname, Func<string> name, TemporalSmoothFunctionDelegate<TValue> smoothFunction)
            : base(
                groupId,
                trackId,
                pname,
                name)
        {
            this.smoothFunction = smoothFunction;
            this.SmoothAmount = 0.1f;
        }

        public float SmoothAmount
        {
            get;
            set;
        }

        public override Type DataType
        {
            get
            {
                return typeof(TValue);
            }
        }

        /// <summary>
        /// Both handles start on the key itself before smoothing places them.
        /// </summary>
        public TemporalBezierKeyframe<TValue> AddKeyFrame(float time, TValue value)
        {
            var keyframe = new TemporalBezierKeyframe<TValue>(
                time,
                value,
                new BezierKnot<TValue>(time, value),
                new BezierKnot<TValue>(time, value));

            this.AddKeyFrames(new Keyframe[]
                {
                    keyframe
                });

            // Only the new key is smoothed; its neighbours keep the handles they had.
            this.Smooth(keyframe, SmoothAmount);

            return keyframe;
        }

        public void Smooth(Keyframe keyFrame, float scale)
        {
            SmoothAmount = scale;

            // With fewer than two keys there are no neighbours to smooth from. The scale is still
            // stored, but no KeyFramesChanged is raised.
            if (KeyFrames.Count < 2)
            {
                return;
            }

            var keyFrameIndex = this.IndexOf(keyFrame as TemporalBezierKeyframe<TValue>);
            // A key that is not in this track gets no smoothing, yet listeners are still told the
            // keys changed.
            if (keyFrameIndex == -1)
            {
                RaiseKeyFramesChanged();
                return;
            }

            this.SuspendUpdate();
            this.SmoothAt(keyFrameIndex, scale);
            this.ResumeUpdate();
            RaiseKeyFramesChanged();
        }

        public void Smooth(float scale)
        {
            SmoothAmount = scale;

            if (KeyFrames.Count < 2)
            {
                return;
            }

            this.SuspendUpdate();
            // Keys are smoothed in index order, each from the values of its neighbours at that
            // moment.
            for (var i = 0; i < this.KeyFrames.Count; i++)
            {
                this.SmoothAt(i, scale);
            }
            this.ResumeUpdate();
            RaiseKeyFramesChanged();
        }

        private void SmoothAt(int i, float scale)
        {
            var last = this.KeyFrames.Count - 1;
            // In a looped track the ends wrap past the opposite end key. With four keys (last =
            // 3), index 0 takes KeyFrames[2] as its left neighbour and index 3 takes KeyFrames[1]
            // as its right one. Unlooped, both ends get null.
            var left = i > 0 ? this.KeyFrames[i - 1] : (this.Looped ? this.KeyFrames[last - 1] : null);
            var right = i < last ? this.KeyFrames[i + 1] : (this.Looped ? this.KeyFrames[1] : null);
            this.smoothFunction(this.KeyFrames[i], left, right, scale);
        }
    }
}
