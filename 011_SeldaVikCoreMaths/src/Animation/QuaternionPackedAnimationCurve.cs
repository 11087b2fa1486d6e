/*
 * Samples rotation keys at a given time. Times before the first key or after the last clamp to
 * that end key. Inside the range, the pair of keys around the time is found and blended by
 * spherical interpolation, unless NoInterpolation is set.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths.Animation.Curves;

namespace SeldaVik.Core.Maths.Animation
{
    public class QuaternionPackedAnimationCurve
    {
        private AnimationSteps<Quaternion> steps;
        private int maxStepLinear;

        public bool NoInterpolation;

        public QuaternionPackedAnimationCurve(
            AnimationSteps<Quaternion> steps,
            int maxStepLinear = 10)
        {
            if (steps == null)
                throw new ArgumentNullException(nameof(steps));

            this.steps = steps;
            this.maxStepLinear = maxStepLinear;
        }

        public Quaternion GetValue(float time)
        {
            if (steps.Count == 1)
                return steps.ElementAt(0);

            if (time <= steps.TimeAt(0))
                return steps.ElementAt(0);

            if (time >= steps.TimeAt(steps.Count - 1))
                return steps.ElementAt(steps.Count - 1);

            int index;
            // Above maxStepLinear keys FindIndex is used, otherwise FindIndexLinear; either way
            // index and index + 1 are read next, so the result must stay below Count - 1.
            if (steps.Count > maxStepLinear)
                index = steps.FindIndex(time);
            else
                index = steps.FindIndexLinear(time);

            float timeA = steps.TimeAt(index);
            float timeB = steps.TimeAt(index + 1);

            Quaternion to = steps.ElementAt(index + 1);
            Quaternion from = steps.ElementAt(index);

            // With keys at 1.0 and 3.0 and time 1.5, fac is (1.5 - 1.0) / (3.0 - 1.0) = 0.25.
            float fac = (time - timeA) / (timeB - timeA);
            // With NoInterpolation the earlier key is held until the last key's time is reached.
            if (NoInterpolation)
                return from;
            return Quaternion.Slerp(from, to, fac);
        }
    }
}
