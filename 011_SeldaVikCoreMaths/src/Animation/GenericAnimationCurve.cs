using System;
using SeldaVik.Core.Maths.Animation.Curves;

namespace SeldaVik.Core.Maths.Animation
{
    /// <summary>
    /// An animation curve over steps of any value type, blended between keys by the interpolator
    /// given (called with the fraction between the two keys, the earlier and the later value).
    /// </summary>
    public class GenericAnimationCurve<T>
    {
        private AnimationSteps<T> steps;
        private Func<float, T, T, T> interpolator;
        private int maxStepLinear;

        public GenericAnimationCurve(
            AnimationSteps<T> steps,
            Func<float, T, T, T> interpolator,
            int maxStepLinear = 10)
        {
            if (steps == null)
                throw new ArgumentNullException(nameof(steps));
            if (interpolator == null)
                throw new ArgumentNullException(nameof(interpolator));

            this.steps = steps;
            this.interpolator = interpolator;
            this.maxStepLinear = maxStepLinear;
        }

        public T GetValue(float time)
        {
            if (steps.Count == 1)
                return steps.ElementAt(0);

            // Times outside the keys hold the first or the last value.
            if (time <= steps.TimeAt(0))
                return steps.ElementAt(0);

            if (time >= steps.TimeAt(steps.Count - 1))
                return steps.ElementAt(steps.Count - 1);

            int index;
            if (steps.Count > maxStepLinear)
                index = steps.FindIndex(time);
            else
                index = steps.FindIndexLinear(time);

            float timeA = steps.TimeAt(index);
            float timeB = steps.TimeAt(index + 1);

            float fac = (time - timeA) / (timeB - timeA);
            return interpolator(fac, steps.ElementAt(index), steps.ElementAt(index + 1));
        }
    }
}
