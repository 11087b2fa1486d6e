/*
 * Eases a quaternion toward each new input with a spherical filter whose time constant is the
 * delay input, stepping it by the time elapsed between calls.
 */
using System;
using SeldaVik.Core.Maths.Filters;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Animation
{
    [StatefulAttribute]
    public class SphericalFilterLibrary
    {
        private SphericalFilter filter;
        private TimeSpan lastTime;

        [Metadata("flt.library.base.animation.sphericalfilter", "SlerpFilter", "Animation",
            Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public Quaternion Filter([Time] TimeSpan time, Quaternion input, float delay = 1,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset = false)
        {
            // The first call or a reset seeds the filter at the input, so the output jumps
            // straight there with no easing.
            if (reset || filter == null)
            {
                filter = new SphericalFilter(input, delay);
                lastTime = time;
                return input;
            }

            var timedifference = time - lastTime;
            // Delay and target are set before stepping, so changes take effect on this same frame.
            filter.FilterTimeInSeconds = delay;
            filter.Target = input;
            filter.Step((float) timedifference.TotalSeconds);
            lastTime = time;
            return filter.Current;
        }
    }
}
