/*
 * Splits a float bezier keyframe into its time and value outputs. A null keyframe yields zero for
 * both.
 */
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Library.Timeline
{
    [FunctionLibrary("Keyframes")]
    public static class KeyframeNodes
    {
        [OperatorAttribute(false)]
        [Slicewise(false)]
        [Metadata("flt.library.base.timeliner.bezierkeyframe.split", "SplitBezierKeyframe", "Timeline", SubCategory = "", Author = "jdoe")]
        public static void Split(FloatBezierKeyframe input, out float time, out float value)
        {
            if (input != null)
            {
                time = input.Time;
                value = input.Value;
            } 
            else
            {
                time = 0;
                value = 0;
            }
        }
    }
}
