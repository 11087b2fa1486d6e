/*
 * Pairs a minimum and maximum of any comparable type; the constructor stores both as given without
 * checking their order.
 */
using System;

namespace SeldaVik.Core.Maths
{
    public struct Range<TItem> where TItem : IComparable<TItem>
    {
        public TItem MinimumValue;
        public TItem MaximumValue;

        public Range(TItem minimumValue, TItem maximumValue)
        {
            this.MinimumValue = minimumValue;
            this.MaximumValue = maximumValue;
        }
    }
}
