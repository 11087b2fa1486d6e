/*
 * Applies the one euro smoothing of the float node to a Vector2 by running two OneEuroFilter
 * instances, one per axis. Both are stepped with the same rate, taken from one shared time and one
 * shared properties object.
 */
#region using
using System;
using System.ComponentModel.Composition;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Filters;
using SharpDX;
#endregion using

namespace SeldaVik.Library.Animation
{
    [Stateful]
    public class OneEuroFilterLibrary2
    {
        OneEuroFilterProperties properties = new OneEuroFilterProperties();
        OneEuroFilter filterx;
        OneEuroFilter filtery;
        TimeSpan lastTime;

        [Metadata("flt.library.base.animation.oneeurofilter2", "OneEuroFilter", "Animation", SubCategory = "Vector2", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public Vector2 Filter(
            [Time] TimeSpan time,
            Vector2 input,
            float delay = 1,
            float minimumCutoff = 1,
            float slopeCutoff = 0.7f,
            float derivativeCutoff = 1,
            [BoolBehaviour(BoolBehaviour.Toggle)] bool reset = false)
        {
            properties.DerivativeCutoff = derivativeCutoff;
            properties.MinimumCutoff = minimumCutoff;
            properties.SlopeCutoff = slopeCutoff;

            // Both filters are created together, so checking filterx alone is enough to know that
            // filtery exists too.
            if (reset || filterx == null)
            {
                filterx = new OneEuroFilter(properties);
                filtery = new OneEuroFilter(properties);
                lastTime = time;
                return input;
            }

            var deltaT = time - lastTime;
            // When the time gap is zero, neither axis is stepped and the last filtered pair is
            // returned, which avoids a division by zero.
            if (deltaT.TotalSeconds != 0)
            {
                float fs = 1f / (float)deltaT.TotalSeconds; //1 / dt = freqence = fs

                // Each axis is filtered on its own, so a jump in X does not change how Y is
                // smoothed.
                filterx.Step(input.X, fs * delay);
                filtery.Step(input.Y, fs * delay);

                lastTime = time;
                return new Vector2(filterx.CurrentValue, filtery.CurrentValue);
            }
            else
                return new Vector2(filterx.CurrentValue, filtery.CurrentValue);
        }
    }
}
