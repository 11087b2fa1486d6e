/*
 * Per-instance frame counters for a node graph: both methods advance and clear the same private
 * state field, so calls to either one move the count the other sees.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [StatefulAttribute]
    public class IntAnimations
    {
        private int state = 0;

        [Metadata("flt.library.base.animation.frameindex", "FrameIndex", "Animation", Author = "Seldavik",
            Help = "Count amount of frames since last reset")]
        [Slicewise(false)]
        [Operator(false)]
        public int FrameIndex([BoolBehaviour(BoolBehaviour.Toggle)] bool enabled,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset)
        {
            // Reset is checked after the increment, so a frame with both enabled and reset returns
            // 0, not 1.
            if (enabled) state++;
            if (reset) state = 0;
            return state;
        }


        [Metadata("flt.library.base.animation.framebang", "FrameBang", "Animation", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public bool FrameBang([BoolBehaviour(BoolBehaviour.Toggle)] bool enabled,
            [BoolBehaviour(BoolBehaviour.Toggle)] int period, [BoolBehaviour(BoolBehaviour.Bang)] bool reset)
        {
            if (enabled) state++;
            if (reset) state = 0;

            // A non-positive period fires on every frame and keeps zero out of the modulo; with
            // period 3 the result is true at counts 0, 3 and 6.
            if (period <= 0) return true;

            return state%period == 0;
        }
    }
}
