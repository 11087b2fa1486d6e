/*
 * Static helpers for sizing and combining spreads. The SpreadMax family yields the slice count for
 * combined inputs: any zero count gives 0, otherwise the largest count wins, and the reader
 * overloads only read each SliceCount before delegating to the integer overloads. Bin-size helpers
 * turn a negative bin size into a result by ceiling division, and the change helpers test
 * IChangedChecker inputs in order, stopping at the first decisive one.
 */
namespace SeldaVik.Core.Collections
{
    using System;

    public static class SpreadUtilities
    {
        /// <summary>
        /// Zero slices give 0 whatever binSize is. A negative binSize returns the ceiling of
        /// sliceCount divided by its magnitude, so 10 and -3 give DivByBinSize(10, 3) = 4; zero or
        /// positive bin sizes pass through unchanged.
        /// </summary>
        public static int NormalizeBinSize(int sliceCount, int binSize)
        {
            if (sliceCount == 0)
                return 0;
            else if (binSize < 0)
            {
                return SpreadUtilities.DivByBinSize(sliceCount, Math.Abs(binSize));
            }

            return binSize;
        }

        /// <summary>
        /// Ceiling division for a positive binSize: DivRem(10, 3) gives 3 with remainder 1, so the
        /// result is 4, while 9 and 3 give exactly 3. A negative sliceCount yields a negative
        /// remainder, so no rounding up happens; a zero or negative binSize is returned unchanged
        /// instead of dividing.
        /// </summary>
        public static int DivByBinSize(int sliceCount, int binSize)
        {
            if (binSize > 0)
            {
                int remainder;
                var div = Math.DivRem(sliceCount, binSize, out remainder);
                if (remainder > 0)
                    div++;
                return div;
            }

            return binSize;
        }

        /// <summary>
        /// Returns true at the first changed input; no inputs give false, and a null entry throws
        /// NullReferenceException.
        /// </summary>
        public static bool AnyChanged(params IChangedChecker[] inputs)
        {
            for (var i = 0; i < inputs.Length; i++)
            {
                if (inputs[i].IsChanged)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false at the first unchanged input; with no inputs the result is true.
        /// </summary>
        public static bool AllChanged(params IChangedChecker[] inputs)
        {
            for (var i = 0; i < inputs.Length; i++)
            {
                if (!inputs[i].IsChanged)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Being the negation of AnyChanged, an empty call gives true.
        /// </summary>
        public static bool NoneChanged(params IChangedChecker[] inputs) => !SpreadUtilities.AnyChanged(inputs);

        /// <summary>
        /// Integer ceiling division by adding vectorSize - 1 before dividing: 10 and 4 give 13 / 4
        /// = 3, 12 and 4 give 3. A zero vectorSize throws DivideByZeroException, and values near
        /// int.MaxValue overflow in the addition.
        /// </summary>
        public static int iDivUp(int value, int vectorSize)
        {
            int factor = vectorSize - 1;
            return (value + factor) / vectorSize;
        }

        public static bool CompareValue<T>(Spread<T> spread1, Spread<T> spread2)
        {
            // Returns true at once when spread1 == spread2 holds, before any slice is read.
            if (spread1 == spread2) return true;
            // Past that check, a single null spread makes the pair unequal.
            if (spread1 == null || spread2 == null)
            {
                return false;
            }

            if (spread1.SliceCount != spread2.SliceCount) return false;

            for (var i = 0; i < spread1.SliceCount; i++)
            {
                var a = spread1[i];
                var b = spread2[i];

                // Nulls are sorted out before Equals so it is never called on a null element; two
                // null slices count as equal, one null slice as unequal.
                if (a == null && b == null) continue;
                if (a == null && b != null) return false;
                if (a != null && b == null) return false;

                // Equality of each pair follows the first spread's element Equals, so an override
                // on T decides.
                if (!spread1[i].Equals(spread2[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes each slice in index order and skips null slices; the spread is not cleared or
        /// resized, so its count is unchanged afterwards.
        /// </summary>
        public static void DisposeAllSpreadItems<T>(this Spread<T> spread) where T : IDisposable
        {
            for (var i = 0; i < spread.SliceCount; i++)
            {
                spread[i]?.Dispose();
            }
        }

        /// <summary>
        /// Reads each reader's SliceCount once and applies the integer rule; a null reader throws
        /// NullReferenceException, and the overloads up to eight readers do the same.
        /// </summary>
        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2)
        {
            var s1 = reader1.SliceCount;
            var s2 = reader2.SliceCount;
            return SpreadUtilities.SpreadMax(s1, s2);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3)
        {
            var s1 = reader1.SliceCount;
            var s2 = reader2.SliceCount;
            var s3 = reader3.SliceCount;
            return SpreadUtilities.SpreadMax(s1, s2, s3);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3,
            ISliceCount reader4)
        {
            var s1 = reader1.SliceCount;
            var s2 = reader2.SliceCount;
            var s3 = reader3.SliceCount;
            var s4 = reader4.SliceCount;
            return SpreadUtilities.SpreadMax(s1, s2, s3, s4);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3,
            ISliceCount reader4, ISliceCount reader5)
        {
            var s1 = reader1.SliceCount;
            var s2 = reader2.SliceCount;
            var s3 = reader3.SliceCount;
            var s4 = reader4.SliceCount;
            var s5 = reader5.SliceCount;
            return SpreadUtilities.SpreadMax(s1, s2, s3, s4, s5);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3,
            ISliceCount reader4, ISliceCount reader5, ISliceCount reader6)
        {
            var s1 = reader1.SliceCount;
            var s2 = reader2.SliceCount;
            var s3 = reader3.SliceCount;
            var s4 = reader4.SliceCount;
            var s5 = reader5.SliceCount;
            var s6 = reader6.SliceCount;
            return SpreadUtilities.SpreadMax(s1, s2, s3, s4, s5, s6);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3,
            ISliceCount reader4, ISliceCount reader5, ISliceCount reader6, ISliceCount reader7)
        {
            var s1 = reader1.SliceCount;
            var s2 = reader2.SliceCount;
            var s3 = reader3.SliceCount;
            var s4 = reader4.SliceCount;
            var s5 = reader5.SliceCount;
            var s6 = reader6.SliceCount;
            var s7 = reader7.SliceCount;
            return SpreadUtilities.SpreadMax(s1, s2, s3, s4, s5, s6, s7);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3,
            ISliceCount reader4, ISliceCount reader5, ISliceCount reader6, ISliceCount reader7, ISliceCount reader8)
        {
            var s1 = reader1.SliceCount;
            var s2 = reader2.SliceCount;
            var s3 = reader3.SliceCount;
            var s4 = reader4.SliceCount;
            var s5 = reader5.SliceCount;
            var s6 = reader6.SliceCount;
            var s7 = reader7.SliceCount;
            var s8 = reader8.SliceCount;
            return SpreadUtilities.SpreadMax(s1, s2, s3, s4, s5, s6, s7, s8);
        }

        /// <summary>
        /// Extension form for any number of readers. An empty array returns 1, so no inputs means
        /// one slice; the first zero count returns 0 at once, otherwise max starts at int.MinValue
        /// and ends as the largest count. Counts {3, 5, 2} give 5, counts {3, 0, 5} give 0.
        /// </summary>
        public static int SpreadMax(this ISliceCount[] readers)
        {
            if (readers.Length == 0)
                return 1;
            else
            {
                int max = int.MinValue;
                for (int i = 0; i < readers.Length; i++)
                {
                    if (readers[i].SliceCount == 0)
                        return 0;
                    else
                        max = Math.Max(max, readers[i].SliceCount);
                }

                return max;
            }
        }

        /// <summary>
        /// The counts at startIndex .. startIndex + count - 1 of the array, by the same rule: none gives 1,
        /// any zero gives 0, otherwise the largest.
        /// </summary>
        public static int SpreadMax(int[] counts, int startIndex, int count)
        {
            if (count == 0)
                return 1;
            int max = int.MinValue;
            // The caller must keep startIndex + count within the array or indexing throws. With
            // counts {4, 7, 0, 2}, start 0 and count 2 give 7, while start 1 and count 2 give 0.
            for (int i = startIndex; i < startIndex + count; i++)
            {
                if (counts[i] == 0)
                    return 0;
                max = Math.Max(max, counts[i]);
            }
            return max;
        }

        /// <summary>
        /// Zero in either argument gives 0, otherwise the larger: (3, 8) gives 8 and (3, 0) gives
        /// 0; negative values are compared as ordinary ints.
        /// </summary>
        public static int SpreadMax(int i1, int i2)
        {
            if (i1 == 0 || i2 == 0)
                return 0;
            else
                return i1 > i2 ? i1 : i2;
        }

        /// <summary>
        /// The nested conditional picks the largest of three: (4, 9, 6) fails i1 &gt; i2, then 9
        /// &gt; 6 returns 9.
        /// </summary>
        public static int SpreadMax(int i1, int i2, int i3)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0)
                return 0;
            else
                return ((i1 > i2) ? ((i1 > i3) ? i1 : i3) : ((i2 > i3) ? i2 : i3));
        }

        /// <summary>
        /// The parameters double as scratch: the winners of (i1, i2) and (i3, i4) meet in a final,
        /// so (2, 7, 5, 3) gives 7 against 5 and returns 7.
        /// </summary>
        public static int SpreadMax(int i1, int i2, int i3, int i4)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0)
                return 0;
            else
            {
                i1 = (i1 > i2 ? i1 : i2);
                i3 = (i3 > i4 ? i3 : i4);
                return i1 > i3 ? i1 : i3;
            }
        }

        /// <summary>
        /// i5 joins the second pair's winner before the final comparison against the first pair's
        /// winner.
        /// </summary>
        public static int SpreadMax(int i1, int i2, int i3, int i4, int i5)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0 || i5 == 0)
                return 0;
            else
            {
                i1 = (i1 > i2 ? i1 : i2);
                i3 = (i3 > i4 ? i3 : i4);
                i3 = (i3 > i5 ? i3 : i5);
                return i1 > i3 ? i1 : i3;
            }
        }

        /// <summary>
        /// Three pairs are reduced first, then the first two winners meet and the result meets the
        /// third.
        /// </summary>
        public static int SpreadMax(int i1, int i2, int i3, int i4, int i5, int i6)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0 || i5 == 0 || i6 == 0)
                return 0;
            else
            {
                i1 = (i1 > i2 ? i1 : i2);
                i3 = (i3 > i4 ? i3 : i4);
                i5 = (i5 > i6 ? i5 : i6);
                i1 = (i1 > i3 ? i1 : i3);
                return (i1 > i5 ? i1 : i5);
            }
        }

        /// <summary>
        /// i7 is folded into the winner of the first four before meeting the (i5, i6) winner: (1,
        /// 2, 3, 4, 5, 6, 9) gives 4, then 9, and 9 beats 6.
        /// </summary>
        public static int SpreadMax(int i1, int i2, int i3, int i4, int i5, int i6, int i7)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0 || i5 == 0 || i6 == 0 || i7 == 0)
                return 0;
            else
            {
                i1 = (i1 > i2 ? i1 : i2);
                i3 = (i3 > i4 ? i3 : i4);
                i5 = (i5 > i6 ? i5 : i6);
                i1 = (i1 > i3 ? i1 : i3);
                i1 = (i1 > i7 ? i1 : i7);
                return (i1 > i5 ? i1 : i5);
            }
        }

        /// <summary>
        /// A balanced tree of seven comparisons: four pairs, two semifinals and one final.
        /// </summary>
        public static int SpreadMax(int i1, int i2, int i3, int i4, int i5, int i6, int i7, int i8)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0 || i5 == 0 || i6 == 0 || i7 == 0 || i8 == 0)
                return 0;
            else
            {
                i1 = (i1 > i2 ? i1 : i2);
                i3 = (i3 > i4 ? i3 : i4);
                i5 = (i5 > i6 ? i5 : i6);
                i7 = (i7 > i8 ? i7 : i8);
                i1 = (i1 > i3 ? i1 : i3);
                i5 = (i5 > i7 ? i5 : i7);
                return (i1 > i5 ? i1 : i5);
            }
        }
    }
}
