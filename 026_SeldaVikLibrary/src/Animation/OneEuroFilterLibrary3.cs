/*
 * Smooths a Vector3 over time with three independent one-euro filters, one per component, which
 * use cutoffs taken from the inputs on each call. The first call or a reset builds fresh filters
 * and passes the input through unchanged. Later calls turn the time since the last step into a
 * rate and step all three filters with it.
 */
using System;
using SeldaVik.Core.Maths.Filters;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Animation
{
    [StatefulAttribute]
    public class OneEuroFilterLibrary3
    {
        private OneEuroFilter filterx;
        private OneEuroFilter filtery;
        private OneEuroFilter filterz;
        private TimeSpan lastTime;
        private OneEuroFilterProperties properties = new OneEuroFilterProperties();

        [Metadata("flt.library.base.animation.oneeurofilter3", "OneEuroFilter", "Animation",
            SubCategory = "Vector3", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public Vector3 Filter([Time] TimeSpan time, Vector3 input, float delay = 1, float minimumCutoff = 1.0f,
            float slopeCutoff = 0.7f, float derivativeCutoff = 1.0f,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset = false)
        {
            // Cutoffs are copied into the properties object on every call, before the reset check,
            // so newly built filters start from the current settings.
            properties.DerivativeCutoff = derivativeCutoff;
            properties.MinimumCutoff = minimumCutoff;
            properties.SlopeCutoff = slopeCutoff;


            if (reset || filterx == null)
            {
                filterx = new OneEuroFilter(properties);
                filtery = new OneEuroFilter(properties);
                filterz = new OneEuroFilter(properties);
                lastTime = time;
                return input;
            }

            var timedifference = time - lastTime;
            // When time has not advanced, the filters are not stepped and lastTime is kept, which
            // also avoids a division by zero; the last filtered values are returned.
            if (timedifference.TotalSeconds != 0)
            {
                // The rate is steps per second scaled by delay: a 0.02 s gap with delay 1 gives 1
                // / 0.02 = 50.
                var invdeltaTime = 1.0f / (float) timedifference.TotalSeconds;
                filterx.Step(input.X, invdeltaTime * delay);
                filtery.Step(input.Y, invdeltaTime * delay);
                filterz.Step(input.Z, invdeltaTime * delay);
                lastTime = time;
                return new Vector3(filterx.CurrentValue, filtery.CurrentValue, filterz.CurrentValue);
            }
            return new Vector3(filterx.CurrentValue, filtery.CurrentValue, filterz.CurrentValue);
        }
    }
}
