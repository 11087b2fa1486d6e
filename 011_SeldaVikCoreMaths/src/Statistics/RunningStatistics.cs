/*
 * Keeps the latest values in a fixed-capacity ring buffer and reports the minimum, maximum and
 * average of what it holds, each null until the first Push.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.Maths.Statistics
{
    public class RunningStatistics
    {
        public RunningStatistics(int elementCount)
        {
            if (elementCount <= 0)
                throw new ArgumentOutOfRangeException("elementCount", "Must be greater than 0");

            elements = new float[elementCount];
        }

        /// <summary>
        /// Slots are in write order within the ring, not push order, and slots not yet written read
        /// 0.
        /// </summary>
        public IReadOnlyList<float> DataBuffer
        {
            get { return elements; }
        }

        public void Push(float value)
        {
            // The write slot wraps to 0 and the count caps at capacity, so the oldest value is
            // overwritten: capacity 3 after pushing 1, 2, 3, 4 holds {4, 2, 3} with writeIndex 1
            // and written 3.
            elements[writeIndex++] = value;
            writeIndex = writeIndex == elements.Length ? 0 : writeIndex;
            written++;
            written = written > elements.Length ? elements.Length : written;

        }

        public bool IsEmpty
        {
            get
            {
                return written == 0;
            }
        }

        public float? MinimumValue
        {
            get
            {
                if (written <= 0)
                    return null;
                // Scanning slots 0 to written - 1 covers exactly the held values both before and
                // after wrapping, since these aggregates ignore order.
                return FloatArrayAggregates.Min(elements, 0, written);
            }
        }
        public float? MaximumValue
        {
            get
            {
                if (written <= 0)
                    return null;
                return FloatArrayAggregates.Max(elements, 0, written);
            }
        }

        public float? Average
        {
            get
            {
                if (written <= 0)
                    return null;
                return FloatArrayAggregates.Mean(elements, 0, written);
            }

        }

        private float[] elements;
        private int written;
        private int writeIndex;
    }
}
