/*
 * Gate holds its output open while open is true and for keepTime units of the time input after
 * open turns false. It measures that gap by adding up the time deltas between calls.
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
    public class BoolTimeAnimations
    {
        float lastTime = 0;
        bool isOpened = false;
        float openTime = 0;

        [Metadata("flt.library.base.animation.gate", "Gate", "Animation", Help = "Gate, keeps value open for a certaint time", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public bool Gate(
            [Time] float time,
            [BoolBehaviour(BoolBehaviour.Toggle)] bool open,
            float keepTime = 2, bool keepOpen = true,
            [BoolBehaviour(BoolBehaviour.Toggle)] bool reset = false
            )
        {
            if (open)
            {
                // With keepOpen, every open call restarts the countdown. Without it, a gate that
                // is already open keeps the time it counted during earlier false calls.
                if (keepOpen)
                {
                    openTime = 0;
                    isOpened = true;
                }
                else if (!isOpened)
                {
                    openTime = 0;
                    isOpened = true;
                }
            }
            else
            {
                // Example with keepTime 2: open at 10, false at 11 gives 1, and false at 12.5
                // gives 2.5, which closes the gate.
                var delta = time - lastTime;
                openTime += delta;
                if (isOpened && openTime>keepTime)
                {
                    isOpened = false;
                }
            }
            // Applied last, so reset overrides an open in the same call.
            if (reset)
            {
                isOpened = false;
                openTime = 0;
            }
            lastTime = time;
            return isOpened;
        }
                
    }
}
