/*
 * Collapses one or two Spreads into a single bool, int or float, with each public method tagged by
 * metadata attributes under an aggregate category. Each method reads elements only up to
 * SliceCount (the bit field uses Count instead), either by indexing the Spread or by walking its
 * Buffer array directly. The float reductions first return a fixed value for an empty input, then
 * pass the buffer with offset 0 and SliceCount to FloatArrayAggregates. No state is shared between
 * methods, so they can be called in any order.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Collections.Reductions
{
    [FunctionLibraryAttribute("Reductions")]
    public static class Reductions
    {
        [Metadata("flt.library.collections.reduction.allequal", "AllEqual", "Aggregate", SubCategory = "", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static bool AllEqualReductionNode<T>(Spread<T> input1, Spread<T> input2)
        {
            // Spreads of different lengths never match, so the loop below can index both with the
            // same i. Two empty spreads pass this check and the loop, so they count as equal.
            if (input1.SliceCount != input2.SliceCount)
                return false;

            for(int i= 0; i<input1.SliceCount;i++)
            {
                // The comparison uses object.Equals on each element, so null elements match only
                // null, and floats compare exactly with no tolerance.
                if(!object.Equals(input1[i], input2[i]))
                    return false;
            }

            return true;
        }

        [Metadata("flt.library.collections.reduction.alltrue", "AllTrue", "Aggregate", SubCategory = "Boolean", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static bool AndReductionNode(Spread<bool> input)
        {
            // An empty spread counts as all true, so AND over nothing returns true.
            if (input.SliceCount == 0)
                return true;

            // Reading Buffer directly is bounded by SliceCount rather than by the array length, so
            // any entries past SliceCount are ignored.
            bool[] array = input.Buffer;
            for(int i = 0; i < input.SliceCount;i++)
            {
                if (!array[i]) return false;
            }

            return true;
        }

        [Metadata("flt.library.collections.reduction.anytrue", "AnyTrue", "Aggregate", SubCategory = "Boolean", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static bool OrReductionNode(Spread<bool> input)
        {
            // An empty spread has no true entry, so OR over nothing returns false.
            if (input.SliceCount == 0)
                return false;

            bool[] array = input.Buffer;
            for (int i = 0; i < input.SliceCount; i++)
            {
                if (array[i]) return true;
            }

            return false;
        }

        [Metadata("flt.library.collections.reduction.bitfield", "BitFieldToInt", "Aggregate", SubCategory = "", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static int BitFieldNode(Spread<bool> input)
        {
            // A null spread gives 0, the same result as a spread with no true entries.
            if (input == null)
                return 0;

            int result = 0;
            // At most the first 8 entries are read, so the result stays within 0 to 255. Unlike
            // the other reductions, this length comes from Count, not SliceCount.
            int numBits = Math.Min(input.Count, 8);
            int multiplier = 1;

            // Entry 0 is the lowest bit. For example, [true, false, true] adds 1 at i=0, skips 2
            // at i=1 and adds 4 at i=2, giving 5.
            for (int i = 0; i < numBits; i++)
            {
                if (input[i])
                    result += multiplier;
                multiplier *= 2;
            }

            return result;
        }

        [Metadata("flt.library.collections.reduction.addfloat", "Sum", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static float AddReductionNodeFloat(Spread<float> input)
        {
            if (input.SliceCount == 0)
                return 0;

            return Core.Maths.Statistics.FloatArrayAggregates.Sum(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.addint", "Sum", "Aggregate", SubCategory = "Int", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static int AddReductionNodeInt(Spread<int> input)
        {
            if (input.SliceCount == 0)
                return 0;

            // Sums directly into an int, so the total has the range of int, not a wider type.
            int result = 0;
            int[] array = input.Buffer;
            for (int i = 0; i < input.SliceCount; i++)
            {
                result += array[i];
            }

            return result;
        }

        [Metadata("flt.library.collections.reduction.mulfloat", "Product", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static float MultiplyReductionNode(Spread<float> input)
        {
            // An empty product returns 1, the identity for multiplication, so multiplying by this
            // result leaves a value unchanged.
            if (input.SliceCount == 0)
                return 1;

            // Only the first SliceCount buffer entries, starting at index 0, go into the product.
            return Core.Maths.Statistics.FloatArrayAggregates.Product(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.minfloat", "Min", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static float MinReductionNode(Spread<float> input)
        {
            // An empty input gives 0, which cannot be told apart from a spread whose real minimum
            // is 0.
            if (input.SliceCount == 0)
                return 0;

            return Core.Maths.Statistics.FloatArrayAggregates.Min(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.maxfloat", "Max", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static float MaxReductionNode(Spread<float> input)
        {
            // As with Min, an empty input returns 0 rather than a sentinel value.
            if (input.SliceCount == 0)
                return 0;

            return Core.Maths.Statistics.FloatArrayAggregates.Max(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.meanfloat", "Mean", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static float MeanReductionNode(Spread<float> input)
        {
            // Returning 0 here keeps the mean from ever dividing by a count of zero.
            if (input.SliceCount == 0)
                return 0;

            return Core.Maths.Statistics.FloatArrayAggregates.Mean(input.Buffer, 0, input.SliceCount);
        }

        [Metadata("flt.library.collections.reduction.meansquarefloat", "Mean", "Aggregate", SubCategory = "Value", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [OperatorAttribute(false)]
        public static float MeanSquareReductionNode(Spread<float> input)
        {
            // Registered with the same display name as the plain mean, but it computes the mean of
            // squares. An empty input likewise returns 0.
            if (input.SliceCount == 0)
                return 0;

            return Core.Maths.Statistics.FloatArrayAggregates.MeanSquare(input.Buffer, 0, input.SliceCount);
        }
    }
}
