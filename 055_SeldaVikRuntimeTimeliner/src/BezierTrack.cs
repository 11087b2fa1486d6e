/*
 * Track of Bezier keyframes whose handles are computed by a smoothing delegate supplied at
 * construction. The delegate receives a key's value, its previous and next neighbours' values
 * (null where there is none) and a scale. It returns the left handle as Item1 and the right handle
 * as Item2. Adding a key smooths it at once with the stored SmoothAmount, and either Smooth
 * overload rewrites handles and then raises KeyFramesChanged a single time.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;

    public class BezierTrack<TValue> : TrackBase<BezierKeyframe<TValue>>, IBezierTrack, ISmoothable 
        where TValue : struct
    {
        /// <summary>
        /// Called with (current, previous, next, scale); previous or next is passed as null at the
        /// ends of a track that is not looped.
        /// </summary>
        private readonly SmoothFunctionDelegate<TValue> smoothFunction;

        public BezierTrack(Func<Guid> groupId, Func<Guid> trackId, string pname, Func<string> name, SmoothFunctionDelegate<TValue> smoothFunction) 
            : base(
                groupId,
                trackId,
                pname,
                name)
        {
            this.smoothFunction = smoothFunction;
            // Default scale used when AddKeyFrame smooths a newly added key.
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
        /// Both handles start equal to the value. The key is added first so that IndexOf can find
        /// it when Smooth runs next.
        /// </summary>
        public BezierKeyframe<TValue> AddKeyFrame(float time, TValue value)
        {
            var keyframe = new BezierKeyframe<TValue>(
                time,
                value,
                value,
                value);

            this.AddKeyFrames(new Keyframe[] 
                {
                    keyframe
                });

            this.Smooth(keyframe, SmoothAmount);

            return keyframe;
        }

        public void Smooth(Keyframe keyFrame, float scale)
        {
            // The scale is stored even when the method returns early, so later AddKeyFrame calls
            // reuse it.
            SmoothAmount = scale;

            // With fewer than two keys there is no neighbour to derive a handle from.
            if (KeyFrames.Count < 2)
            {
                return;
            }

            var keyFrameIndex = this.IndexOf(keyFrame as BezierKeyframe<TValue>);
            // A key that is not on this track only triggers the change notification; no handles
            // are touched.
            if (keyFrameIndex == -1)
            {
                RaiseKeyFramesChanged();
                return;
            }

            // Handle writes happen between SuspendUpdate and ResumeUpdate, and one
            // RaiseKeyFramesChanged follows after them.
            this.SuspendUpdate();
            if (keyFrameIndex == 0)
            {
                // On a looped track the first key's previous neighbour is the key at Count - 2,
                // not the last key. With 5 keys, key 0 is smoothed between keys 3 and 1.
                if (this.Looped)
                {
                    var controllPoints = this.smoothFunction(
                    this.KeyFrames[keyFrameIndex].Value,
                    this.KeyFrames[this.KeyFrames.Count - 2].Value,
                    this.KeyFrames[keyFrameIndex + 1].Value,
                    scale);

                    this.KeyFrames[keyFrameIndex].LeftHandle = controllPoints.Item1;
                    this.KeyFrames[keyFrameIndex].RightHandle = controllPoints.Item2;
                }
                else
                {
                    var controllPoints = this.smoothFunction(
                    this.KeyFrames[keyFrameIndex].Value,
                    null,
                    this.KeyFrames[keyFrameIndex + 1].Value,
                    scale);

                    // With no previous neighbour only the right handle is written; the left handle
                    // keeps its earlier value.
                    this.KeyFrames[keyFrameIndex].RightHandle = controllPoints.Item2;
                }
            }
            else if (keyFrameIndex == this.KeyFrames.Count - 1)
            {
                // On a looped track the last key's next neighbour is key 1. With 5 keys, key 4 is
                // smoothed between keys 3 and 1, the same neighbours used for key 0.
                if (this.Looped)
                {
                    var controllPoints = this.smoothFunction(
                    this.KeyFrames[keyFrameIndex].Value,
                    this.KeyFrames[keyFrameIndex - 1].Value,
                    this.KeyFrames[1].Value,
                    scale);

                    this.KeyFrames[keyFrameIndex].LeftHandle = controllPoints.Item1;
                    this.KeyFrames[keyFrameIndex].RightHandle = controllPoints.Item2;
                }
                else
                {
                    var controllPoints = this.smoothFunction(
                    this.KeyFrames[keyFrameIndex].Value,
                    this.KeyFrames[keyFrameIndex - 1].Value,
                    null,
                    scale);

                    // With no next neighbour only the left handle is written.
                    this.KeyFrames[keyFrameIndex].LeftHandle = controllPoints.Item1;
                }
            }
            else
            {
                var controllPoints = this.smoothFunction(
                    this.KeyFrames[keyFrameIndex].Value,
                    this.KeyFrames[keyFrameIndex - 1].Value,
                    this.KeyFrames[keyFrameIndex + 1].Value,
                    scale);

                this.KeyFrames[keyFrameIndex].LeftHandle = controllPoints.Item1;
                this.KeyFrames[keyFrameIndex].RightHandle = controllPoints.Item2;
            }

            this.ResumeUpdate();
            RaiseKeyFramesChanged();
        }

        /// <summary>
        /// Applies the same neighbour rules as the single-key overload to every key, in index
        /// order. With two keys on a track that is not looped, key 0 gets only a right handle from
        /// (v0, null, v1) and key 1 only a left handle from (v1, v0, null).
        /// </summary>
        public void Smooth(float scale)
        {
            SmoothAmount = scale;

            if (KeyFrames.Count < 2)
            {
                return;
            }

            this.SuspendUpdate();
            for (var i = 0; i < this.KeyFrames.Count; i++)
            {
                if (i == 0)
                {
                    if (this.Looped)
                    {
                        var controllPoints = this.smoothFunction(
                        this.KeyFrames[i].Value,
                        this.KeyFrames[this.KeyFrames.Count - 2].Value,
                        this.KeyFrames[i + 1].Value,
                        scale);

                        this.KeyFrames[i].LeftHandle = controllPoints.Item1;
                        this.KeyFrames[i].RightHandle = controllPoints.Item2;
                    }
                    else
                    {
                        var controllPoints = this.smoothFunction(
                        this.KeyFrames[i].Value,
                        null,
                        this.KeyFrames[i + 1].Value,
                        scale);

                        this.KeyFrames[i].RightHandle = controllPoints.Item2;
                    }
                }
                else if (i == this.KeyFrames.Count - 1)
                {
                    if (this.Looped)
                    {
                        var controllPoints = this.smoothFunction(
                        this.KeyFrames[i].Value,
                        this.KeyFrames[i - 1].Value,
                        this.KeyFrames[1].Value,
                        scale);

                        this.KeyFrames[i].LeftHandle = controllPoints.Item1;
                        this.KeyFrames[i].RightHandle = controllPoints.Item2;
                    }
                    else
                    {
                        var controllPoints = this.smoothFunction(
                        this.KeyFrames[i].Value,
                        this.KeyFrames[i - 1].Value,
                        null,
                        scale);

                        this.KeyFrames[i].LeftHandle = controllPoints.Item1;
                    }
                }
                else
                {
                    var controllPoints = this.smoothFunction(
                        this.KeyFrames[i].Value,
                        this.KeyFrames[i - 1].Value,
                        this.KeyFrames[i + 1].Value,
                        scale);

                    this.KeyFrames[i].LeftHandle = controllPoints.Item1;
                    this.KeyFrames[i].RightHandle = controllPoints.Item2;
                }
            }

            this.ResumeUpdate();
            RaiseKeyFramesChanged();
        }
    }
}
