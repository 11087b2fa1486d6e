/*
 * Boolean operators for the Logic function library: a two-input AND marked Slicewise(false), plus
 * variadic AND and OR that pass their params array to AllTrue and AnyTrue.
 */
using SeldaVik.Core.Maths.Statistics;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Collections.Spreads
{
    [FunctionLibrary("Logic")]
    public static class GroupLogic
    {
        [Metadata("flt.library.operators.params.and", CommandSymbol = "AND2", Category = "Boolean", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Slicewise(false)]
        public static bool AndValue2(bool i1, bool i2)
        {
            return i1 && i2;
        }

        /// <summary>
        /// Uses the same registry key as AndValue2 above. It differs in its CommandSymbol and in
        /// taking any number of inputs instead of exactly two.
        /// </summary>
        [Metadata("flt.library.operators.params.and", CommandSymbol = "AND", Category = "Boolean", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Operator]
        public static bool AndValue(params bool[] input)
        {
            return input.AllTrue();
        }

        [Metadata("flt.library.operators.params.or", CommandSymbol = "OR", Category = "Boolean", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Operator]
        public static bool OrValue(params bool[] input)
        {
            return input.AnyTrue();
        }


    }


}
