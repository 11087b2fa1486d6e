/*
 * Variadic float operators for the Arithmetic function library. Each takes any number of values as
 * a params array and folds them into one result. Sum, product, maximum and minimum are handed to
 * extension methods, and subtraction uses an explicit loop. The Metadata attributes give each
 * operator its registry key, symbol and category, and the methods share no state.
 */
using SeldaVik.Core.Maths.Statistics;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Collections.Spreads
{
    [FunctionLibrary("Arithmetic")]
    public static class GroupArithmetic
    {

        [Metadata("flt.library.operators.params.add", CommandSymbol = "+", Category = "Value", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Operator]
        public static float AddValue(params float[] input)
        {
            return input.Sum();
        }

        [Metadata("flt.library.operators.params.subtract", CommandSymbol = "-", Category = "Value", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Operator]
        public static float SubtractValue(params float[] input)
        {
            // Subtraction runs left to right from the first element, so {10, 3, 2} gives 10 - 3 -
            // 2 = 5, and a single element comes back unchanged. An empty array has no element 0,
            // so indexing it throws IndexOutOfRangeException.
            var value = input[0];

            for (int i = 1; i < input.Length; i++)
                value -= input[i];


            return value;
        }

        [Metadata("flt.library.operators.params.multiply", CommandSymbol = "*", Category = "Value", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Operator]
        public static float MultiplyValue(params float[] input)
        {
            return input.Product();
        }

        [Metadata("flt.library.operators.params.max", CommandSymbol = "Max", Category = "Value", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Operator]
        public static float MaxValue(params float[] input)
        {
            return input.Max();
        }

        [Metadata("flt.library.operators.params.min", CommandSymbol = "Min", Category = "Value", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Operator]
        public static float MinValue(params float[] input)
        {
            return input.Min();
        }



    }


}
