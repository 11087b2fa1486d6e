/*
 * Smooths a float with a OneEuroFilter. The cutoff settings are written into one properties object
 * on every call, and the step rate is one over the seconds since the last step, scaled by delay.
 */
#region using
using System;
using System.ComponentModel.Composition;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Filters;
#endregion using

namespace SeldaVik.Library.Animation
{
    [Stateful]
    public class OneEuroFilterLibrary
    {
        OneEuroFilterProperties properties = new OneEuroFilterProperties();
        OneEuroFilter filter;
        TimeSpan lastTime;

        [Metadata("flt.library.base.animation.oneeurofilter", "OneEuroFilter", "Animation", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float Filter(
            [Time] TimeSpan time,
            float input,
            float delay = 1, 
            float minimumCutoff = 1,
            float slopeCutoff = 0.7f,
            float derivativeCutoff = 1,
            [BoolBehaviour(BoolBehaviour.Toggle)] bool reset = false)
        {
            properties.DerivativeCutoff = derivativeCutoff;
            properties.MinimumCutoff = minimumCutoff;
            properties.SlopeCutoff = slopeCutoff;

            // The filter is built from properties on the first call or a reset, and the input is
            // returned unfiltered.
            if (reset || filter == null)
            {
                filter = new OneEuroFilter(properties);
                lastTime = time;
                return input;
            }

            var deltaT = time - lastTime;
            // A zero gap would divide by zero, so such calls return the last value without
            // stepping and leave lastTime unchanged. For example, calls 0.02 s apart give fs 50,
            // and with delay 1 the filter is stepped with 50.
            if (deltaT.TotalSeconds != 0)
            {
                float fs = 1f / (float)deltaT.TotalSeconds; //1 / dt = freqence = fs

                filter.Step(input, fs*delay);
                lastTime = time;
                return filter.CurrentValue;
            }
            else
                return filter.CurrentValue;
        }
    }
}
