/*
 * Three counter nodes share one running value. Each call first applies the first-call and reset
 * rule, then adds increment on up and subtracts it on down. The clamped and wrapped variants then
 * bring the sum back into a range. currentValue and first are instance fields, so using more than
 * one of these methods on the same instance makes them share a single count.
 */
using SharpDX;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    public class Counter
    {
        /// <summary>
        /// Running total carried between calls; only the reset branch and the up and down steps
        /// change it.
        /// </summary>
        private float currentValue;
        /// <summary>
        /// True until the first call, which forces the counter to start from defaultValue.
        /// </summary>
        private bool first = true;

        [Metadata("flt.library.base.animation.counterunlimited", "Counter", "Animation",
                  SubCategory = "Unlimited",
                  Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float CounterUnlimited(
            [BoolBehaviour(BoolBehaviour.Bang)] bool up,
            [BoolBehaviour(BoolBehaviour.Bang)] bool down,
            float increment = 1,
            float defaultValue = 0,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset = false)
        {
            // On the very first call, or on reset, up and down are ignored for that call and
            // defaultValue is returned as is.
            if (first || reset)
            {
                first = false;
                currentValue = defaultValue;
                return defaultValue;
            }

            if (up)
            {
                currentValue += increment;
            }

            // Up and down are both checked, so firing them together nets zero change: from 5 with
            // increment 2 the value goes to 7 and back to 5.
            if (down)
            {
                currentValue -= increment;
            }

            return currentValue;
        }

        [Metadata("flt.library.base.animation.counterclamp", "Counter", "Animation",
            SubCategory = "Clamped",
            Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float CounterClamp(
            [BoolBehaviour(BoolBehaviour.Bang)] bool up,
            [BoolBehaviour(BoolBehaviour.Bang)] bool down,
            float minimum = 0,
            float maximum = 100,
            float increment = 1,
            float defaultValue = 0,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset = false)
        {
            if (first || reset)
            {
                first = false;
                currentValue = defaultValue;
                return defaultValue;
            }

            if (up)
            {
                currentValue += increment;
            }

            if (down)
            {
                currentValue -= increment;
            }

            // Clamp runs after both steps and is stored back, so the total stays in range after
            // any normal call; e.g. 100 plus 1 gives 101, which is stored as 100. The reset branch
            // above returns defaultValue without clamping.
            currentValue = MathUtil.Clamp(currentValue,
                                          minimum,
                                          maximum);
            return currentValue;
        }

        [Metadata("flt.library.base.animation.counterwrap", "Counter", "Animation",
            SubCategory = "Wrapped",
            Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float CounterWrap(
            [BoolBehaviour(BoolBehaviour.Bang)] bool up,
            [BoolBehaviour(BoolBehaviour.Bang)] bool down,
            float minimum = 0,
            float maximum = 100,
            float increment = 1,
            float defaultValue = 0,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset = false)
        {
            if (first || reset)
            {
                first = false;
                currentValue = defaultValue;
                return defaultValue;
            }

            if (up)
            {
                currentValue += increment;
            }

            if (down)
            {
                currentValue -= increment;
            }

            // Gives ValueMap.MapWrap the same range as source and target and stores its result, so
            // the next step starts from the wrapped value rather than the raw sum.
            currentValue = ValueMap.MapWrap(currentValue,
                                            minimum, maximum,
                                            minimum, maximum);
            return currentValue;
        }
    }
}
