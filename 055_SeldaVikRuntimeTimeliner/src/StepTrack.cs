/*
 * A track of keyframes holding values of any type, with no interpolation between them. After each
 * keyframe change it rebuilds an AnimationSteps evaluator from the keyframes' times and values,
 * exposed as StepEvaluator, or clears it when the track is empty.
 */
using SeldaVik.Core.Maths.Animation;
using SeldaVik.Core.Maths.Animation.Curves;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Timeliner
{
    public class StepTrack<TValue> : TrackBase<Keyframe<TValue>>
    {
        /// <summary>
        /// Null until the first keyframe change and again whenever the track becomes empty.
        /// </summary>
        private AnimationSteps<TValue> steps;

        public AnimationSteps<TValue> StepEvaluator
        {
            get => steps;
        }

        public StepTrack(Func<Guid> groupId, Func<Guid> trackId, string pname, Func<string> name) : base(groupId, trackId, pname, name)
        {

        }

        public override Type DataType
        {
            get { return typeof(TValue); }
        }

        public Keyframe<TValue> AddKeyFrame(float time, TValue value)
        {
            var keyframe = new Keyframe<TValue>(time, value);
            AddKeyFrames(keyframe);
            return keyframe;
        }

        protected override void OnKeyFramesChanged()
        {
            // Base handling runs first, before the step table is rebuilt.
            base.OnKeyFramesChanged();

            if(KeyFrames.Count > 0)
            {
                var times = KeyFrames.Select(k => k.Time).ToArray();
                var vals = KeyFrames.Select(k => k.Value).ToArray();
                // Times and values are copied into arrays, so the table reflects keyframes only as
                // they were at this change.
                steps = new AnimationSteps<TValue>(times, vals);
            }
            else
            {
                steps = null;
            }
        }
    }
}
