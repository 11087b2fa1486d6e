/*
 * Wraps the four ordered float comparisons as boolean functions, each a single comparison of the
 * first input against the second with no state.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Linq;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Comparison")]
    public static class Comparison
    {
        [Metadata("flt.library.base.comparison.greaterthan", ">", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.base.comparison.greaterthan.reduce", MainParameterOrder.Head)]
        public static bool GreaterThan(float input1, float input2)
        {
            // Strict comparison: 2 > 2 is false here, while GreaterThanEqual(2, 2) is true.
            return input1 > input2;
        }

        [Metadata("flt.library.base.comparison.lowerthan", "<", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.base.comparison.lowerthan.reduce", MainParameterOrder.Head)]
        public static bool LowerThan(float input1, float input2)
        {
            // A NaN input makes this and every other comparison in this class return false, as
            // IEEE float comparison requires.
            return input1 < input2;
        }



        [Metadata("flt.library.base.comparison.greaterthaneq", ">=", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.base.comparison.greaterthaneq.reduce", MainParameterOrder.Head)]
        public static bool GreaterThanEqual(float input1, float input2)
        {
            return input1 >= input2;
        }

        [Metadata("flt.library.base.comparison.lowerthaneq", "<=", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.base.comparison.lowerthaneq.reduce", MainParameterOrder.Head)]
        public static bool LowerThanEqual(float input1, float input2)
        {
            // With a NaN input, LowerThanEqual(a, b) and GreaterThan(a, b) both return false, so
            // one is not the negation of the other.
            return input1 <= input2;
        }
    }
}
