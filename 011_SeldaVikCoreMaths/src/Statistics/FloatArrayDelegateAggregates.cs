/*
 * Finds the smallest and largest float that a converter yields over any sequence of items, in one
 * enumeration that calls the converter once per item. Empty input returns the inverted seeds,
 * MinimumValue float.MaxValue and MaximumValue float.MinValue.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Maths.Statistics
{
    public static class FloatArrayDelegateAggregates
    {
        public static Range<float> Bounds<TITem>(IEnumerable<TITem> items, Func<TITem, float> floatConverter)
        {

            var currentExtents = new Range<float>();
            currentExtents.MaximumValue = float.MinValue;
            currentExtents.MinimumValue = float.MaxValue;
            foreach (var item in items)
            {
                var p = floatConverter(item);
                currentExtents.MaximumValue = currentExtents.MaximumValue > p ? currentExtents.MaximumValue : p;
                currentExtents.MinimumValue = currentExtents.MinimumValue < p ? currentExtents.MinimumValue : p;

            }
            return currentExtents;
        }
    }
}
