/*
 * Stateful per-frame animation nodes: each class keeps values between calls, so a method's result
 * depends on earlier frames as well as the current inputs. Every class except Randomize has a
 * first flag that sends the first call down a separate path, usually one that stores the input or
 * an initial value. Within a class, all methods read and write the same fields, so calls to
 * different methods on one instance overwrite each other's stored value and first flag. The
 * time-based nodes take an absolute time and work from its difference to the time saved on the
 * previous call.
 */
using System;

using SharpDX;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    public class FloatAnimations
    {
        /// <summary>
        /// Set to false by whichever method runs first; until then each method treats its call as
        /// the start.
        /// </summary>
        bool first = true;
        /// <summary>
        /// Shared by PlusEqual, FrameDifference, IIR and Keep as their running or remembered value.
        /// </summary>
        float state = 0.0f;
        
        [Metadata("flt.library.base.animation.plusequal", "+=", "Animation", Author = "Seldavik", Help = "Increments by a fixed amount every frame" )]
        [Slicewise(false),Operator(false)]
        public float PlusEqual(
            [Default(true)]
            bool enabled,
            float initial,
            float input,

            [BoolBehaviour(BoolBehaviour.Press)]
            bool reset
            )
        {
            // The increment is applied before the reset check, so on a first or reset frame it is
            // discarded and the output is exactly initial. With initial 2 and input 0.5, the
            // outputs run 2, 2.5, 3.
            if (enabled)
            {
                state += input;
            }

            if (reset || first)
            {
                state = initial;
                first = false;
            }

            return state;
        }

        [Metadata("flt.library.base.animation.framedifference", "FrameDifference", "Animation", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false), Operator(false)]
        public float FrameDifference(float input)
        {
            // The first call has no previous value, so it returns zero and only records the input.
            // With inputs 3 and then 5, the outputs are 0 and then 2.
            if (first)
            {
                first = false;
                state = input;
                return 0.0f;
            }
            var delta = input - state;
            state = input;
            return delta;
        }
        
        [Metadata("flt.library.base.animation.iir", "IIR", "Animation", Author = "Seldavik", Help = "IIR filter, lerps with previous frame value")]
        [Slicewise(false), Operator(false)]
        public float IIR(float input, float amount = 0.5f)
        {
            if (first)
            {
                first = false;
                state = input;
            }
            else
            {
                // Lerp gives input + (state - input) * amount, so amount 0 follows the input and 1
                // holds the previous value. From state 0 with input 10 and amount 0.5, the outputs
                // are 5, then 7.5.
                float lerped = (float)MathUtil.Lerp(input, state, amount);
                state = lerped;
            }
            return state;
        }

        [Metadata("flt.library.base.animation.keep", "Keep", "Animation", Author = "Seldavik", Help = "Keeps a copy of the value if element is pressed")]
        [Slicewise(false), Operator(false)]
        public float Keep(float input,[BoolBehaviour(BoolBehaviour.Press)] bool keep)
        {
            // The first call always captures the input, so Keep never returns the unset zero.
            if (first)
            {
                first = false;
                state = input;
            }
            else
            {
                if (keep)
                {
                    state = input;
                }
            }
            return state;
        }
    }

    [Stateful]
    public class FloatTimeAnimations
    {
        bool first = true;

        /// <summary>
        /// Saved on every call, including disabled ones, so the next delta covers only the time
        /// since the last call.
        /// </summary>
        float lastTime = 0.0f;
        float state = 0.0f;

        [Metadata("flt.library.base.animation.stopwatch", "Stopwatch", "Animation", Author = "Seldavik", Help = "Stopwatch animation, uses system time")]
        [Slicewise(false), Operator(false)]
        public float Stopwatch([Time] float time, bool enabled = true, float speed = 1.0f, [BoolBehaviour(BoolBehaviour.Press)] bool reset = false)
        {
            // A reset holds the output at zero for as long as it is set.
            if (reset || first)
            {
                state = 0.0f;
                first = false;
            }
            else
            {
                // While disabled, lastTime still advances below, so the paused time is skipped
                // rather than added later. With speed 2 and time going from 1.0 to 1.5, state
                // grows by 1.0.
                if (enabled)
                {
                    float delta = time - lastTime;
                    state = state + delta * speed;
                }
            }
            lastTime = time;
            return state;
        }

        [Metadata("flt.library.base.animation.lfo", "LFO", "Animation", Author = "Seldavik", Help = "")]
        [Slicewise(false), Operator(false)]
        public float LFO([Time] float time,
            [Default(true)]
            bool enabled, 
            [Default(1.0f)]
            float period,
            bool reverse,
            [BoolBehaviour(BoolBehaviour.Press)]
            bool reset,
            out int cycles)
        {
            // Resetting also records the current time, so the next frame's delta starts from this
            // frame and not from an old lastTime.
            if (reset || first)
            {
                state = 0.0f;
                first = false;
                cycles = 0;
                lastTime = time;
                return 0.0f;
            }
            else
            {
                float output;

                if (enabled)
                {
                    float delta = (float) time - lastTime;

                    // Dividing by period turns seconds into cycles. A period of 2 with 0.5 s
                    // elapsed adds 0.25. A period of zero makes comp infinite in float arithmetic.
                    float comp = 1.0f / period;

                    delta = delta * comp;

                    if (reverse)
                    {
                        state = state - delta;
                    }
                    else
                    {
                        state = state + delta;
                    }
                }                

                // The output is the fractional part of state, and the integer part becomes cycles.
                // A state of 2.75 gives output 0.75 and 2 cycles. In reverse, state goes negative,
                // Abs keeps the output positive, and cycles counts down: -1.25 gives 0.25 and -1.
                output = Convert.ToSingle(Math.Abs(state - Math.Truncate(state)));
                cycles = (int)Math.Truncate(state);
                
                lastTime = time;

                return output;
            }          
        }

        
    }

    [Stateful]
    [OpenGeneric]
    public class GenericAnimations<T> where T : IEquatable<T>
    {
        bool first = true;
        T previousValue;

        /// <summary>
        /// The first call always reports a change. After that, the static object.Equals treats two
        /// nulls as equal and otherwise calls the previous value's Equals(object).
        /// </summary>
        [Metadata("flt.library.base.animation.change", "Change", "Animation", SubCategory = "Generic", Author = "Seldavik", Help = "Indicates that value has changed from the previous frame. \r\nPlease note that this node keeps a reference from previous element (copy in case of struct)")]
        [Slicewise(false), Operator(false)]
        public void Change(T value, out bool output)
        {
            if (first)
            {
                output = true;
            }
            else
            {
                output = !object.Equals(previousValue, value);
            }
            first = false;
            // For reference types this stores the reference itself, so the same instance passed
            // again compares equal even if its contents were changed in between.
            previousValue = value;
        }
    }

    [Stateful]
    public class Randomize
    {
        /// <summary>
        /// Each instance owns its own generator, separate from those of the other nodes.
        /// </summary>
        Random random = new Random();
        float lastValue;

        [Metadata("flt.library.base.animation.random", "Random", "Animation", SubCategory = "", Author = "Seldavik", Help = "")]
        [Slicewise(false),Operator(false)]
        public float Random(
            bool enabled = true)
        {           
            // NextDouble gives a value from 0 up to but not including 1. While disabled, the last
            // value is repeated, and it stays 0 if the node was never enabled.
            if(enabled) lastValue = (float) random.NextDouble();
            return lastValue;
        }
        
        
    }

    [Stateful]
    public class Stepper1d
    {
        bool first = true;
        System.Random random = new System.Random();
        float current;

        [Metadata("flt.library.base.animation.stepper", "RandomStep", "Animation", SubCategory = "", Author = "Seldavik", Help = "")]
        [Slicewise(false),Operator(false)]
        public float Random(
            float width,
            bool apply,
            float initialValue,
            bool reset)
        {

            // Reset here is a plain bool, so holding it pins the output to initialValue on every
            // frame.
            if (reset || first)
            {
                current = initialValue;
                first = false;
            }
            else if (apply)
            {
                // Each applied frame moves by noise times width, a random walk with steps of up to
                // half the width either way. A width of 2 and noise of 0.3 adds 0.6.
                float noise = RandomUtil.NextFloat(random, -0.5f, 0.5f);
                current = current + noise * width;
            }

            return current;            
        }
        
        
    }

    [Stateful]
    public class Stepper2d
    {

        bool first = true;
        System.Random random = new System.Random();
        Vector2 current;

        [Metadata("flt.library.base.animation.stepper2d", "RandomStep", "Animation", SubCategory = "2d", Author = "Seldavik", Help = "")]
        [Slicewise(false),Operator(false)]
        public Vector2 Random(
            Vector2 width,
            bool apply,
            Vector2 initialValue,
            bool reset)
        {

            if (reset || first)
            {
                current = initialValue;
                first = false;
            }
            else if (apply)
            {
                float noise1 = RandomUtil.NextFloat(random, -0.5f, 0.5f);
                float noise2 = RandomUtil.NextFloat(random, -0.5f, 0.5f);

                var noiseVector = new Vector2(noise1, noise2);

                // Vector2 multiplication is component-wise, so each axis is scaled by its own
                // width component. A width of (2, 0) moves only x.
                current = current + noiseVector * width;
            }

            return current;
        }
        
        
    }

    [Stateful]
    public class Vector2Animations
    {
        bool first = true;
        /// <summary>
        /// Shared by all three Vector2 methods, as in FloatAnimations.
        /// </summary>
        Vector2 state = Vector2.Zero;

        [Metadata("flt.library.base.animation.plusequal2", "+=", "Animation", SubCategory = "Vector2", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false),Operator(false)]
        public Vector2 PlusEqual(
            
            [Default(true)]bool enabled, Vector2 initial, Vector2 input
            , [BoolBehaviour(BoolBehaviour.Press)]bool reset
            )
        {

            // As in the float version, the increment is dropped on a first or reset frame, so the
            // output then equals initial.
            if (enabled)
            {
                state += input;
            }

            if (reset || first)
            {
                state = initial;
                first = false;
            }

            return state;
        }

        [Metadata("flt.library.base.animation.framedifference2", "FrameDifference", "Animation", SubCategory = "Vector2", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false), Operator(false)]
        public Vector2 FrameDifference(Vector2 input)
        {
            // The first frame returns a zero vector and stores the input as the baseline for the
            // next difference.
            if (first)
            {
                first = false;
                state = input;
                return Vector2.Zero;
            }
            var delta = input - state;
            state = input;
            return delta;
        }

        [Metadata("flt.library.base.animation.keep2", "Keep", "Animation", SubCategory = "Vector2", Author = "Seldavik", Help = "Keeps a copy of the value if element is pressed")]
        [Slicewise(false), Operator(false)]
        public Vector2 Keep(Vector2 input, [BoolBehaviour(BoolBehaviour.Press)] bool keep)
        {
            // The first call captures the input, and after that only frames with keep set replace
            // it.
            if (first)
            {
                first = false;
                state = input;
            }
            else
            {
                if (keep)
                {
                    state = input;
                }
            }
            return state;
        }
    }


    [Stateful]
    public class Vector3Animations
    {
        bool first = true;
        /// <summary>
        /// Shared by all three Vector3 methods, so one instance should serve only one of them.
        /// </summary>
        Vector3 state = Vector3.Zero;

        [Metadata("flt.library.base.animation.plusequal3", "+=", "Animation", SubCategory = "Vector3", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false), Operator(false)]
        public Vector3 PlusEqual(

            [Default(true)]bool enabled, Vector3 initial, Vector3 input
            , [BoolBehaviour(BoolBehaviour.Press)]bool reset
            )
        {

            // The increment is added before the reset check, so a reset or first frame returns
            // initial exactly.
            if (enabled)
            {
                state += input;
            }

            if (reset || first)
            {
                state = initial;
                first = false;
            }

            return state;
        }

        [Metadata("flt.library.base.animation.framedifference3", "FrameDifference", "Animation", SubCategory = "Vector3", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false), Operator(false)]
        public Vector3 FrameDifference(Vector3 input)
        {
            // The first call returns a zero vector and records the input as the baseline.
            if (first)
            {
                first = false;
                state = input;
                return Vector3.Zero;
            }
            var delta = input - state;
            state = input;
            return delta;
        }

        [Metadata("flt.library.base.animation.keep3", "Keep", "Animation", SubCategory = "Vector3", Author = "Seldavik", Help = "Keeps a copy of the value if element is pressed")]
        [Slicewise(false), Operator(false)]
        public Vector3 Keep(Vector3 input, [BoolBehaviour(BoolBehaviour.Press)] bool keep)
        {
            // The first call stores the input, and later calls change it only when keep is set.
            if (first)
            {
                first = false;
                state = input;
            }
            else
            {
                if (keep)
                {
                    state = input;
                }
            }
            return state;
        }
    }
}
