/*
 * Samples vector keys at a given time. Out-of-range times clamp to the first or last key. Inside
 * the range, the pair of keys around the time is found and blended linearly, unless
 * NoInterpolation is set.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths.Animation.Curves;

namespace SeldaVik.Core.Maths.Animation
{
    public class Vector3PackedAnimationCurve
    {
        private AnimationSteps<Vector3> steps;
        private int maxStepLinear;

        public bool NoInterpolation;

        public Vector3PackedAnimationCurve(
            AnimationSteps<Vector3> steps,
            int maxStepLinear = 10)
        {
            if (steps == null)
                throw new ArgumentNullException(nameof(steps));

            this.steps = steps;
            this.maxStepLinear = maxStepLinear;
        }

        public Vector3 GetValue(float time)
        {
            // handle special cases
            if (steps.Count == 1)
                return steps.ElementAt(0);

            // After both clamps, the time lies strictly inside the key range before the search
            // runs.
            if (time <= steps.TimeAt(0))
                return steps.ElementAt(0);

            if (time >= steps.TimeAt(steps.Count - 1))
                return steps.ElementAt(steps.Count - 1);

            int index;
            // Long key lists use FindIndex and short ones a linear scan; the cut-off comes from
            // the constructor and defaults to 10.
            if (steps.Count > maxStepLinear)
                index = steps.FindIndex(time);
            else
                index = steps.FindIndexLinear(time);

            float timeA = steps.TimeAt(index);
            float timeB = steps.TimeAt(index + 1);

            Vector3 to = steps.ElementAt(index + 1);
            Vector3 from = steps.ElementAt(index);

            float fac = (time - timeA) / (timeB - timeA);
            if (NoInterpolation)
                return from;
            // Lerp blends each component: from (0,0,0) to (4,2,0) at fac 0.25 gives (1,0.5,0).
            return Vector3.Lerp(from, to, fac);
        }
    }
}
