/*
 * Stateless operations on Spread collections: sorting, prefix sums, cartesian pairings, filtering
 * and repeating, slicing, concatenation, interleaving and indexed writes. Most methods read their
 * input spreads and write results into ref or out parameters, setting each output's SliceCount
 * themselves, so a caller can pass the same output spread on every evaluation. Count,
 * FirstOrDefault and FirstIndexOf return their result instead. Many methods shrink their outputs
 * to zero slices and return early on empty input. PrefixSum or PrefixSumBoolean turn counts or
 * flags into write offsets, and WriteTable expands a count table into one source index per
 * produced element.
 */
using System;
using SharpDX;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;

using SeldaVik.Core.Maths;


namespace SeldaVik.Library.Collections.Spreads
{
    [FunctionLibrary("SpreadOperations")]
    public static class SpreadOperations
    {
        #region SORTING
        [Metadata("flt.library.collections.generic.sort", "Sort", "Generic", HeaderKey = "LambdaProcessor", Author = "devuser")]
        [Operator(false)]
        public static void Sort<T>(Spread<T> input, ref Spread<T> output)
        {
            // Only the live slice range of the input is used, whatever the capacity of its buffer.
            var count = input.SliceCount;

            // The output takes the input's length before anything is copied, so an empty input
            // leaves an empty output.
            output.SliceCount = count;

            if (count == 0) return;

            // Values are copied into the output buffer first and sorted there, so the input
            // spread's order is not touched.
            Array.Copy(input.Buffer, output.Buffer, count);

            // Sorting is limited to the first count elements and uses the default comparer for T,
            // so T must be comparable, or Array.Sort throws InvalidOperationException.
            Array.Sort(output.Buffer, 0, count);

        }

        [Metadata("flt.library.collections.generic.sortindices", "Sort", "Generic", HeaderKey = "LambdaProcessor", SubCategory = "Indices", Author = "devuser")]
        [Operator(false)]
        public static void SortIndices<T>(Spread<T> input, ref Spread<T> output, ref Spread<int> outputIndices)
        {
            var count = input.SliceCount;

            // Both outputs match the input length, one for sorted values and one for their
            // original positions.
            output.SliceCount = count;
            outputIndices.SliceCount = count;

            if (count == 0) return;

            var indicesBuffer = outputIndices.Buffer;

            // Seeds the index buffer with 0..count-1 so that each index starts paired with its own
            // value.
            for (int i = 0; i < count; i++) indicesBuffer[i] = i;

            Array.Copy(input.Buffer, output.Buffer, count);

            // The keys/items overload of Array.Sort moves each index along with its value, e.g.
            // input [5,1,3] gives output [1,3,5] and indices [1,2,0]. The sort is not stable, so
            // equal values may end up with their indices in either order.
            Array.Sort(output.Buffer, indicesBuffer, 0, count);
        }

        #endregion

        #region PrefixSum

        [Metadata("flt.library.collections.int.prefixsum", "PrefixSum", "Integer", Help = "Performs prefix sum indices compaction from a count table", Author = "devuser")]
        [Operator(false)]
        public static void PrefixSum(Spread<int> input, ref Spread<int> output)
        {
            // Exclusive prefix sum: slice i receives the sum of all inputs before i, never
            // including input[i] itself.
            var count = input.SliceCount;

            output.SliceCount = count;

            if (count == 0) return;

            var array = input.Buffer;
            var arrayOutput = output.Buffer;

            var total = 0;

            for (int i = 0; i < count; i++)
            {
                // The running total is written before input[i] is added, e.g. input [2,0,3] yields
                // [0,2,2] and a final total of 5 that is not stored.
                arrayOutput[i] = total;
                total += array[i];
            }

        }



        [Metadata("flt.library.collections.bool.prefixsum", "PrefixSum", "Boolean", Help = "Performs prefix sum indices compaction from a bool table", Author = "devuser")]
        [Operator(false)]
        public static void PrefixSumBoolean(Spread<bool> input, ref Spread<int> output)
        {
            // Same exclusive scan as PrefixSum, but each true flag counts as 1 and each false as
            // 0.
            var count = input.SliceCount;

            output.SliceCount = count;

            if (count == 0) return;

            var array = input.Buffer;
            var arrayOutput = output.Buffer;

            var total = 0;

            for (int i = 0; i < count; i++)
            {
                // For flags [true,false,true,true] the output is [0,1,1,2], so each true element's
                // value is its position in a compacted list of the selected elements.
                arrayOutput[i] = total;
                total += array[i] ? 1 : 0;
            }

        }

        [Metadata("flt.library.collections.int.writesumtable", "SummedTable", "Integer", SubCategory = "PrefixSum", Help = "Builds a write table froma compacted prefix sum table", Author = "devuser")]
        [Operator(false)]
        public static void WriteTable(Spread<int> input, ref Spread<int> output)
        {
            // Expands a count table: each index i is written input[i] times in a row, making an
            // output as long as the sum of all counts.
            var count = input.SliceCount;

            if (count == 0)
            {
                output.SliceCount = 0;
                return;
            }

            int total = 0;

            // First pass: sums the counts to size the output exactly before anything is written.
            for (int i = 0; i < count; i++) total += input[i];

            int o = 0;

            // For input [2,0,3] the total is 5 and the output becomes [0,0,2,2,2]; a zero count
            // produces no entries for that index.
            output.SliceCount = total;

            for (int i = 0; i < count; i++)
            {
                var size = input[i];

                for (int j = 0; j < size; j++)
                {
                    // o runs across all groups in order, so each group's entries follow the
                    // previous group's without gaps.
                    output[o++] = i;
                }
            }

        }

        #endregion

        #region Connect

        [Metadata("flt.library.collections.generic.connectall", "ConnectAll", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void ConnectAll<TItem>(Spread<TItem> input1, Spread<TItem> input2, ref Spread<TItem> outputFrom, ref Spread<TItem> outputTo)
        {
            // Pairs every element of input1 with every element of input2, giving count1 * count2
            // pairs with input2 varying fastest.
            var count1 = input1.SliceCount;
            var count2 = input2.SliceCount;

            // Returns early when SpreadMax reports zero. If only one input is empty, the product
            // below is zero and the outputs still end up empty.
            var max = SpreadUtilities.SpreadMax(input1, input2);

            if (max == 0)
            {
                outputFrom.SliceCount = 0;
                outputTo.SliceCount = 0;
                return;
            }

            // outputFrom and outputTo are parallel: slice idx of each holds the two ends of one
            // pair.
            outputFrom.SliceCount = count1 * count2;
            outputTo.SliceCount = count1 * count2;

            var f = outputFrom.Buffer;
            var t = outputTo.Buffer;

            int idx = 0;

            for (int i = 0; i < count1; i++)
            {
                var v1 = input1[i];

                for (int j = 0; j < count2; j++)
                {
                    var v2 = input2[j];

                    // For input1 [a,b] and input2 [x,y,z], outputFrom is [a,a,a,b,b,b] and
                    // outputTo is [x,y,z,x,y,z].
                    f[idx] = v1;
                    t[idx] = v2;
                    idx++;
                }
            }

        }


        [Metadata("flt.library.collections.generic.connectall.3d.distance", "ConnectAll", "3d", HeaderKey = "LambdaProcessor", SubCategory = "Distance", Author = "devuser")]
        [Operator(false)]
        public static void ConnectAll3dDistance(Spread<Vector3> input1, Spread<Vector3> input2, float minimumDistance, [Default(1f)] float maximumDistance, ref Spread<Vector3> outputFrom, ref Spread<Vector3> outputTo)
        {
            var count1 = input1.SliceCount;
            var count2 = input2.SliceCount;

            // Either input being empty means there are no pairs at all.
            if (count1 == 0 || count2 == 0)
            {
                outputFrom.SliceCount = 0;
                outputTo.SliceCount = 0;
                return;
            }

            var maxD = maximumDistance;
            var minD = minimumDistance;

            // Both limits are squared so they can be compared with DistanceSquared, which avoids a
            // square root for each pair. For example, limits 0.5 and 1 become 0.25 and 1.
            maxD *= maxD; minD *= minD;

            // The outputs are first sized for the worst case of every pair passing the test, then
            // trimmed once filtering is done.
            outputFrom.SliceCount = count1 * count2;
            outputTo.SliceCount = count1 * count2;

            var f = outputFrom.Buffer;
            var t = outputTo.Buffer;

            int idx = 0;

            for (int i = 0; i < count1; i++)
            {
                var v1 = input1[i];

                for (int j = 0; j < count2; j++)
                {
                    var v2 = input2[j];

                    var dist = Vector3.DistanceSquared(v1, v2);

                    // A pair 0.8 apart has squared distance 0.64, which passes with limits 0.5 and
                    // 1; a pair 1.2 apart (1.44) is dropped.
                    if (dist >= minD && dist <= maxD)
                    {
                        f[idx] = v1;
                        t[idx] = v2;
                        idx++;
                    }

                }
            }


            // Trims both outputs to the number of pairs actually kept. The pairs keep their
            // input1-major order.
            outputFrom.SliceCount = idx;
            outputTo.SliceCount = idx;

        }


        [Metadata("flt.library.collections.generic.connectall.2d.distance", "ConnectAll", "2d", HeaderKey = "LambdaProcessor", SubCategory = "Distance", Author = "devuser")]
        [Operator(false)]
        public static void ConnectAll2dDistance(Spread<Vector2> input1, Spread<Vector2> input2, float minimumDistance, [Default(1f)] float maximumDistance, ref Spread<Vector2> outputFrom, ref Spread<Vector2> outputTo)
        {
            var count1 = input1.SliceCount;
            var count2 = input2.SliceCount;

            if (count1 == 0 || count2 == 0)
            {
                outputFrom.SliceCount = 0;
                outputTo.SliceCount = 0;
                return;
            }

            var maxD = maximumDistance;
            var minD = minimumDistance;

            // Squaring both limits lets them be compared directly with Vector2.DistanceSquared.
            maxD *= maxD; minD *= minD;

            outputFrom.SliceCount = count1 * count2;
            outputTo.SliceCount = count1 * count2;

            var f = outputFrom.Buffer;
            var t = outputTo.Buffer;

            int idx = 0;

            for (int i = 0; i < count1; i++)
            {
                var v1 = input1[i];

                for (int j = 0; j < count2; j++)
                {
                    var v2 = input2[j];

                    var dist = Vector2.DistanceSquared(v1, v2);

                    // Both limits are inclusive, so a pair exactly at minimumDistance or
                    // maximumDistance is kept.
                    if (dist >= minD && dist <= maxD)
                    {
                        f[idx] = v1;
                        t[idx] = v2;
                        idx++;
                    }

                }
            }


            // Only the first idx slices hold accepted pairs, so both outputs are cut down to that
            // count.
            outputFrom.SliceCount = idx;
            outputTo.SliceCount = idx;

        }

        #endregion

        #region Common

        [Metadata("flt.library.collections.generic.empty", "Empty", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void Empty<TItem>(ref Spread<TItem> output)
        {
            output.SliceCount = 0;
        }

        [Metadata("flt.library.collections.generic.count", "Count", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static int Count<TItem>(Spread<TItem> input)
        {
            return input.SliceCount;
        }

        [Metadata("flt.library.collections.generic.firstordefault", "FirstOrDefault", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static TItem FirstOrDefault<TItem>(Spread<TItem> input)
        {
            // An empty input yields default(TItem), which is null for reference types and zero for
            // value types, instead of throwing.
            return input.SliceCount > 0 ? input[0] : default;
        }



        [Metadata("flt.library.collections.generic.firstindexof", "FirstIndexOf", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static int FirstIndexOf<TItem>(Spread<TItem> input, TItem search, out bool isFound)
        {
            for (int i = 0; i < input.SliceCount; i++)
            {
                // object.Equals accepts null on either side and treats two nulls as equal, so a
                // null search value can match a null element.
                if (object.Equals(input[i], search))
                {
                    isFound = true;
                    return i;
                }
            }

            // The not-found case is reported both ways: isFound is false and the return value is
            // -1.
            isFound = false;

            return -1;

        }


        [Metadata("flt.library.collections.generic.splitfirst", "SplitFirst", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void SplitFirst<TItem>(Spread<TItem> input, ref Spread<TItem> firstElement, ref Spread<TItem> otherElements)
        {
            // An empty input empties both outputs, so firstElement never holds a stale value.
            if (input.SliceCount == 0)
            {
                firstElement.SliceCount = 0;
                otherElements.SliceCount = 0;
                return;
            }

            firstElement.SliceCount = 1;
            // A one-element input leaves otherElements empty and puts that element in
            // firstElement.
            otherElements.SliceCount = input.SliceCount - 1;


            firstElement[0] = input[0];

            for (int i = 0; i < input.SliceCount - 1; i++)
            {
                // Each remaining element moves down by one, so input [a,b,c] gives [b,c].
                otherElements[i] = input[i + 1];
            }
        }

        [Metadata("flt.library.collections.generic.splitlast", "SplitLast", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void SplitLast<TItem>(Spread<TItem> input, ref Spread<TItem> otherElements, ref Spread<TItem> lastElement)
        {
            if (input.SliceCount == 0)
            {
                lastElement.SliceCount = 0;
                otherElements.SliceCount = 0;
                return;
            }

            // Mirror of SplitFirst: all but the last element go to otherElements, and the last
            // goes alone to lastElement.
            otherElements.SliceCount = input.SliceCount - 1;
            lastElement.SliceCount = 1;

            for (int i = 0; i < input.SliceCount - 1; i++)
            {
                otherElements[i] = input[i];
            }

            // Read after the loop; for a one-element input this is input[0] and otherElements
            // stays empty.
            lastElement[0] = input[input.SliceCount - 1];

        }

        [Metadata("flt.library.collections.generic.elementat", "ElementsAt", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void SlicesAt<TItem>(Spread<TItem> input, Spread<int> sliceIndex, ref Spread<TItem> output)
        {
            // Returns early when SpreadMax over the data and the index list reports zero.
            var count = SpreadUtilities.SpreadMax(input, sliceIndex);

            if (count == 0)
            {
                output.SliceCount = 0;
                return;
            }

            // The output length follows the index list, not the data, so indices [2,2,0] over
            // [a,b,c] give [c,c,a].
            output.SliceCount = sliceIndex.SliceCount;

            for (int i = 0; i < output.SliceCount; i++) output[i] = input[sliceIndex[i]];

        }

        [Metadata("flt.library.collections.generic.elementatscalar", "ElementAt", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void SliceAt<TItem>(Spread<TItem> input, int sliceIndex, ref TItem output)
        {
            // A null or empty input yields default(TItem). Otherwise sliceIndex is passed straight
            // to the Spread indexer.
            output = (input == null || input.SliceCount <= 0) ? default : input[sliceIndex];
        }

        #endregion

        #region IfThenElse

        [Metadata("flt.library.collections.generic.flattenifthenelse", "BooleanSwitch", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [OpenGeneric()]
        [Operator(false)]
        public static void IfTheElseFlatten<TItem>(Spread<bool> boolean, Spread<TItem> inputFalse, Spread<TItem> inputTrue, ref Spread<TItem> output)
        {
            // The slice count comes from SpreadMax over all three inputs; each input is then read
            // at every i up to it.
            var count = SpreadUtilities.SpreadMax(boolean, inputFalse, inputTrue);

            output.SliceCount = count;

            for (int i = 0; i < count; i++)
            {
                // Each slice picks from inputTrue or inputFalse by its flag, e.g. flags
                // [true,false] with false [a,b] and true [x,y] give [x,b].
                output[i] = boolean[i] ? inputTrue[i] : inputFalse[i];
            }

        }

        #endregion

        #region Range

        [Metadata("flt.library.collections.generic.getrange", "GetRange", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void GetRange<TItem>(Spread<TItem> input, int startOffset, int count, ref Spread<TItem> output)
        {
            // Only an empty input short-circuits. Otherwise the output always has exactly count
            // slices.
            if (input.SliceCount == 0)
            {
                output.SliceCount = 0;
                return;
            }

            output.SliceCount = count;

            for (int i = 0; i < count; i++)
            {
                // Slice i of the output comes from input position startOffset + i, e.g.
                // startOffset 2 and count 3 read positions 2, 3 and 4.
                output[i] = input[i + startOffset];
            }

        }

        #endregion

        #region Flow Control

        [FlowControl("Apply", true)]
        [Metadata("flt.library.collections.generic.hold", "Hold", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void Hold<TItem>(Spread<TItem> input, ref Spread<TItem> output)
        {
            // Copies the input into the output through AssignFrom, with the update tied to the
            // "Apply" flow-control attribute.
            output.AssignFrom(input);
        }

        #endregion

        #region SETTERS

        [Metadata("flt.library.collections.generic.setelements", "SetElements", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void SetElements<TItem>(Spread<TItem> input, Spread<int> writeIndices, Spread<TItem> values, ref Spread<TItem> output)
        {
            // The output starts as a copy of the input and keeps its length; writes only replace
            // existing slices.
            output.SliceCount = input.SliceCount;

            if (output.SliceCount == 0) return;

            var inpBuffer = input.Buffer;
            var outBuffer = output.Buffer;

            // The input is copied element by element before any writes, so the writes only change
            // the output.
            for (int i = 0; i < input.SliceCount; i++) outBuffer[i] = inpBuffer[i];

            // Writes run in order for the count from SpreadMax over the indices and values, so a
            // repeated index keeps the last value written to it.
            var count = SpreadUtilities.SpreadMax(writeIndices, values);

            for (int i = 0; i < count; i++)
            {
                // For input [a,b,c], indices [2,0] and values [x,y], the output is [y,b,x].
                output[writeIndices[i]] = values[i];
            }

        }

        [Metadata("flt.library.collections.generic.setelementsbool", "SetElementsIf", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void SetElementsIf<TItem>(Spread<TItem> input, Spread<int> writeIndices, Spread<bool> apply, Spread<TItem> values, ref Spread<TItem> output)
        {
            // Same copy-then-overwrite scheme as SetElements, but each write is gated by its apply
            // flag.
            output.SliceCount = input.SliceCount;

            if (output.SliceCount == 0) return;

            var inpBuffer = input.Buffer;
            var outBuffer = output.Buffer;

            for (int i = 0; i < input.SliceCount; i++) outBuffer[i] = inpBuffer[i];

            // The write count comes from SpreadMax over indices, flags and values.
            var count = SpreadUtilities.SpreadMax(writeIndices, apply, values);

            for (int i = 0; i < count; i++)
            {
                // A false flag skips that write, so the copied input value stays in place.
                if (apply[i]) output[writeIndices[i]] = values[i];
            }

        }

        #endregion

        #region Square/Cube

        [Metadata("flt.library.collections.generic.square", "Square", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void SquareDefault<TItem>(Spread<TItem> inputX, Spread<TItem> inputY, ref Spread<TItem> outputX, ref Spread<TItem> outputY)
        {
            if (SpreadUtilities.SpreadMax(inputX, inputY) == 0)
            {
                outputX.SliceCount = 0;
                outputY.SliceCount = 0;
                return;
            }

            // For X [1,2] and Y [a,b,c], outputX is [1,1,1,2,2,2] and outputY is [a,b,c,a,b,c],
            // six slices each.
            outputX.SliceCount = inputX.SliceCount * inputY.SliceCount;
            outputY.SliceCount = inputX.SliceCount * inputY.SliceCount;

            int o = 0;

            for (int i = 0; i < inputX.SliceCount; i++)
            {
                for (int j = 0; j < inputY.SliceCount; j++)
                {
                    outputX[o] = inputX[i];
                    outputY[o] = inputY[j];
                    o++;
                }
            }

        }

        [Metadata("flt.library.collections.generic.squareinterleave", "Square", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic.Interleaved", Author = "devuser")]
        [Operator(false)]
        public static void Square<TItem>(Spread<TItem> inputX, Spread<TItem> inputY, ref Spread<TItem> output)
        {
            if (SpreadUtilities.SpreadMax(inputX, inputY) == 0)
            {
                output.SliceCount = 0;
                return;
            }

            // Two slices per pair, so X [1,2] and Y [a,b,c] give 12 slices:
            // [1,a,1,b,1,c,2,a,2,b,2,c].
            output.SliceCount = inputX.SliceCount * inputY.SliceCount * 2;

            int o = 0;

            for (int i = 0; i < inputX.SliceCount; i++)
            {
                for (int j = 0; j < inputY.SliceCount; j++)
                {
                    output[o] = inputX[i]; o++;
                    output[o] = inputY[j]; o++;
                }
            }

        }

        [Metadata("flt.library.collections.generic.cube", "Cube", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void Cube<TItem>(Spread<TItem> inputX, Spread<TItem> inputY, Spread<TItem> inputZ, ref Spread<TItem> outputX, ref Spread<TItem> outputY, ref Spread<TItem> outputZ)
        {
            if (SpreadUtilities.SpreadMax(inputX, inputY, inputZ) == 0)
            {
                outputX.SliceCount = 0;
                outputY.SliceCount = 0;
                outputZ.SliceCount = 0;
                return;
            }

            // All three outputs get the same product length, e.g. 2 * 3 * 2 = 12 slices.
            outputX.SliceCount = inputX.SliceCount * inputY.SliceCount * inputZ.SliceCount;
            outputY.SliceCount = inputX.SliceCount * inputY.SliceCount * inputZ.SliceCount;
            outputZ.SliceCount = inputX.SliceCount * inputY.SliceCount * inputZ.SliceCount;

            int o = 0;

            for (int i = 0; i < inputX.SliceCount; i++)
            {
                for (int j = 0; j < inputY.SliceCount; j++)
                {
                    for (int k = 0; k < inputZ.SliceCount; k++)
                    {
                        // Slice o of each output is one coordinate of the same triple, so the
                        // three outputs stay aligned.
                        outputX[o] = inputX[i];
                        outputY[o] = inputY[j];
                        outputZ[o] = inputZ[k];
                        o++;
                    }
                }
            }

        }

        [Metadata("flt.library.collections.generic.cubeinterleave", "Cube", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic.Interleaved", Author = "devuser")]
        [Operator(false)]
        public static void CubeInterleave<TItem>(Spread<TItem> inputX, Spread<TItem> inputY, Spread<TItem> inputZ, ref Spread<TItem> output)
        {
            if (SpreadUtilities.SpreadMax(inputX, inputY, inputZ) == 0)
            {
                output.SliceCount = 0;
                return;
            }

            // Three slices per triple, so 2 * 3 * 2 inputs give 36 slices laid out as
            // x,y,z,x,y,z,...
            output.SliceCount = inputX.SliceCount * inputY.SliceCount * inputZ.SliceCount * 3;

            int o = 0;

            for (int i = 0; i < inputX.SliceCount; i++)
            {
                for (int j = 0; j < inputY.SliceCount; j++)
                {
                    for (int k = 0; k < inputZ.SliceCount; k++)
                    {
                        output[o] = inputX[i]; o++;
                        output[o] = inputY[j]; o++;
                        output[o] = inputZ[k]; o++;
                    }
                }
            }

        }

        #endregion

        #region Matrix Operations

        [Metadata("flt.library.collections.matrix.join", "Join", "Matrix", Author = "devuser")]
        [Operator(false)]
        public static void JoinMatrix(Spread<float> input, ref Spread<Matrix> output)
        {
            // The number of matrices comes from MathUtils.iDivUp applied to the float count and
            // 16.
            var count = MathUtils.iDivUp(input.SliceCount, 16);

            output.SliceCount = count;

            var inputBuffer = input.Buffer;
            var outputBuffer = output.Buffer;

            int o = 0;

            for (int i = 0; i < count; i++)
            {
                var m = new Matrix();

                // SharpDX's single-index Matrix indexer fills the matrix row by row (M11, M12, ...
                // M44), so floats 0-3 form the first row.
                for (int j = 0; j < 16; j++) m[j] = input[o++];

                outputBuffer[i] = m;
            }

        }


        #endregion

        #region Common

        [Metadata("flt.library.collections.generic.concatscalar", "ConcatScalar", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void ConcatScalar<TItem>(ref Spread<TItem> output, params TItem[] input)
        {
            // The params array is handed to Set together with its length, so the output receives
            // exactly the scalars passed in.
            output.Set(input, input.Length);
        }


        [Metadata("flt.library.collections.generic.concat", "Concat", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void Concat<TItem>(ref Spread<TItem> output, ref Spread<int> outputCount, params Spread<TItem>[] input)
        {
            int sum = 0;

            // The first pass fills outputCount and totals the lengths so the output can be sized
            // once.
            outputCount.SliceCount = input.Length;

            for (int i = 0; i < input.Length; i++)
            {
                outputCount[i] = input[i].SliceCount;
                sum += input[i].SliceCount;
            }

            output.SliceCount = sum;

            var o = 0;

            for (int i = 0; i < input.Length; i++)
            {
                var size = input[i].SliceCount;

                for (int j = 0; j < size; j++)
                {
                    // o continues across parts, so each part starts right after the previous one
                    // ends.
                    output[o] = input[i][j];
                    o++;
                }
            }

        }


        [Metadata("flt.library.collections.generic.interleave", "Interleave", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void Interleave<TItem>(ref Spread<TItem> output, params Spread<TItem>[] input)
        {
            // The row count comes from SpreadMax over all inputs; the output has that many rows,
            // each with one slice per input.
            var max = SpreadUtilities.SpreadMax(input);

            output.SliceCount = max * input.Length;


            int o = 0;

            for (int i = 0; i < max; i++)
            {
                for (int j = 0; j < input.Length; j++)
                {
                    // Slices are taken round-robin across the inputs, e.g. A [a0,a1] and B [b0,b1]
                    // give [a0,b0,a1,b1].
                    output[o] = input[j][i];
                    o++;
                }
            }

        }

        #endregion

        #region Flatten

        [Metadata("flt.library.collections.generic.flatten", "Flatten", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void FlattenSpreadOfSpread<TItem>(Spread<Spread<TItem>> input, ref Spread<TItem> output, ref Spread<int> outputCount)
        {
            int sum = 0;

            outputCount.SliceCount = input.SliceCount;

            for (int i = 0; i < input.SliceCount; i++)
            {
                var sp = input[i];

                // A null inner spread counts as zero elements, so it still gets a count slice and
                // keeps outputCount aligned with the input.
                outputCount[i] = sp == null ? 0 : sp.SliceCount;

                sum += outputCount[i];
            }

            output.SliceCount = sum;

            int o = 0;

            for (int i = 0; i < input.SliceCount; i++)
            {
                // Null inner spreads are skipped when copying, which matches their recorded count
                // of zero.
                if (input[i] != null)
                {
                    for (int j = 0; j < input[i].SliceCount; j++)
                    {
                        output[o] = input[i][j];
                        o++;
                    }
                }
            }

        }

        #endregion

        #region Select

        [Metadata("flt.library.collections.generic.selectif", "Select", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void SelectBool<TItem>(Spread<TItem> input, Spread<bool> select, ref Spread<TItem> output, ref Spread<int> formerIndex)
        {
            // The loop bound comes from SpreadMax over the data and the flags.
            var count = SpreadUtilities.SpreadMax(input, select);

            if (count == 0)
            {
                output.SliceCount = 0;
                formerIndex.SliceCount = 0;
                return;
            }

            // Both outputs are sized for the case where every slice is selected, then trimmed
            // after filtering.
            output.SliceCount = count;
            formerIndex.SliceCount = count;

            int o = 0;

            for (int i = 0; i < count; i++)
            {
                if (select[i])
                {
                    output[o] = input[i];
                    // formerIndex records where each kept element came from, e.g. flags
                    // [false,true,true] over [a,b,c] give [b,c] with indices [1,2].
                    formerIndex[o] = i;
                    o++;
                }
            }

            // Only the first o slices were written, so both outputs are cut to that count.
            output.SliceCount = o;
            formerIndex.SliceCount = o;

        }

        [Metadata("flt.library.collections.generic.repeat", "Repeat", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void Select<TItem>(Spread<TItem> input, Spread<int> select, ref Spread<TItem> output, ref Spread<int> formerIndex)
        {
            var count = SpreadUtilities.SpreadMax(input, select);

            if (count == 0)
            {
                output.SliceCount = 0;
                formerIndex.SliceCount = 0;
                return;
            }

            int total = 0;

            // Negative counts are clamped to zero, so they drop the element instead of reducing
            // the total.
            for (int i = 0; i < count; i++) total += Math.Max(0, select[i]);

            // For input [a,b,c] and counts [2,0,1] the total is 3, giving [a,a,c] with former
            // indices [0,0,2].
            output.SliceCount = total;
            formerIndex.SliceCount = total;

            int o = 0;

            for (int i = 0; i < count; i++)
            {
                var size = Math.Max(0, select[i]);

                // Copies of one element are written next to each other, and groups keep the input
                // order.
                for (int j = 0; j < size; j++)
                {
                    output[o] = input[i];
                    formerIndex[o] = i;
                    o++;
                }
            }

        }


        #endregion

        #region Shift

        [Metadata("flt.library.collections.generic.shiftabsolute", "Shift", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void ShiftAbsoluta<TItem>(Spread<TItem> input, int shift, ref Spread<TItem> output)
        {
            var count = input.SliceCount;

            if (count == 0)
            {
                output.SliceCount = 0;
                return;
            }

            output.SliceCount = count;

            int o = shift;

            for (int i = 0; i < count; i++)
            {
                output[i] = input[i + o];
            }

        }

        #endregion

        #region Reverse

        [Metadata("flt.library.collections.generic.reverse", "Reverse", "Collections", HeaderKey = "LambdaProcessor", SubCategory = "Generic", Author = "devuser")]
        [Operator(false)]
        public static void Reverse<TItem>(Spread<TItem> input, ref Spread<TItem> output)
        {
            output.SliceCount = input.SliceCount;

            // o starts at the last index and moves down while i moves up, so [a,b,c] becomes
            // [c,b,a]. An empty input gives an empty output because the loop never runs.
            int o = input.SliceCount - 1;

            for (int i = 0; i < input.SliceCount; i++)
            {
                output[i] = input[o];
                o--;
            }

        }

        #endregion
    }
}
