/*
 * Four boolean nodes that keep state across calls: OneOff latches, Toggle flips, UpDown reports
 * rising and falling edges, and FirstFrame fires once. OneOff, Toggle and UpDown all read and
 * write the single state field, so on one instance a call to one of them changes what the others
 * see next.
 */
#region usings
using System.ComponentModel.Composition;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
#endregion usings

namespace SeldaVik.Library.Animation
{
    [Stateful]
    public class BoolAnimations
    {
        bool first = true;
        /// <summary>
        /// Shared by OneOff, Toggle and UpDown, and starts false, so UpDown treats false as the
        /// previous input before its first call.
        /// </summary>
        bool state = false;

        [Metadata("flt.library.base.animation.oneoff", "OneOff", "Animation", Help = "One off trigger, stays true when set until reset", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public void OneOff(
            [BoolBehaviour(BoolBehaviour.Toggle)] bool set, 
            [BoolBehaviour(BoolBehaviour.Toggle)] bool reset, 
            [Name("Output")] out bool output, 
            [Name("Inverse Output")] out bool invOutput)
        {
            if (set)
                state = true;
            // Reset is checked after set, so when both are true in one call the result is false.
            if (reset)
                state = false;
            output = state;
            invOutput = !state;
        }

        [Metadata("flt.library.base.animation.toggle", "Toggle", "Animation", Help = "Toggles state when set is true", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public void Toggle(
            [BoolBehaviour(BoolBehaviour.Toggle)] bool set, 
            [BoolBehaviour(BoolBehaviour.Toggle)] bool reset, 
            [Name("Output")] out bool output, 
            [Name("Inverse Output")] out bool invOutput)
        {
            // Flips on every call while set is true, so from false a set held for three calls
            // gives true, false, true.
            if (set)
                state = !state;
            if (reset)
                state = false;
            output = state;
            invOutput = !state;
        }    

        [Metadata("flt.library.base.animation.updown", "UpDown", "Animation", Help = "Toggles state when we go up and down", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public void UpDown(
            [BoolBehaviour(BoolBehaviour.Toggle)] bool input, 
            out bool up, 
            out bool down)
        {
            up = false;
            down = false;
            // A flag is raised only when the input differs from the last one, so up is true for a
            // single call after a false-to-true change.
            if (state != input)
            {
                if (input)
                {
                    up = true;
                }
                else
                {
                    down = true;
                }
            }
            state = input;
        }

        [Metadata("flt.library.base.animation.firstframe", "FirstFrame", "Animation", Help = "Triggered once on open", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public bool FirstFrame(
            [BoolBehaviour(BoolBehaviour.Toggle)] bool force)
        {
            // The first call returns true and clears the flag, and later calls just pass force
            // through.
            if (first)
            {
                first = false;
                return true;
            }
            else
                return force;
        }

    }
}
