/*
 * Smooths a float toward its input with a LinearFilter. Each call steps the filter by the real
 * seconds elapsed since the previous call of the time input.
 */
#region using

using System;
using System.ComponentModel.Composition;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths.Filters;
#endregion using

namespace SeldaVik.Library.Animation
{
    [Stateful]
    public class LinearFilterLibrary
    {
        LinearFilter filter;
        TimeSpan lastTime;

        [Metadata("flt.library.base.animation.linearfilter", "LinearFilter", "Animation", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float Filter(
            [Time] TimeSpan time,
            float input,
            float delay = 1,
            [BoolBehaviour(BoolBehaviour.Toggle)] bool reset = false)
        {
            // On the first call or a reset, a new filter is built at the input and the input is
            // returned unchanged, so no step uses an undefined elapsed time.
            if (reset || filter==null)
            {
                filter = new LinearFilter(input, delay);
                lastTime = time;
                return input;
            }

            var deltaT = time - lastTime;
            // Delay and target are set again on every call, so a change to either one takes effect
            // on the next step.
            filter.FilterTimeInSeconds = delay;
            filter.Target = input;
            filter.Step((float)deltaT.TotalSeconds);
            lastTime = time;
            return filter.Current;
        }
    }
}
