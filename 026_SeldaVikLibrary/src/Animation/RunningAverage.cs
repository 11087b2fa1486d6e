/*
 * Keeps a buffer of recent float samples and reports the minimum, maximum and mean of the stored
 * samples on each call. The buffer size follows elementCount, and a sample is written only while
 * append is true.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [StatefulAttribute]
    public class RunningAverage
    {
        private const int DefaultElementCount = 10;
        private Spread<float> data = new Spread<float>(DefaultElementCount);

        private int writeOffset = 0;

        [Metadata("flt.library.base.animation.runningaverage", "RunningAverage", "Value", Author = "Seldavik", Help = "Computes Min/Max and Average for every frame")]
        [Slicewise(false)]
        [Operator(false)]
        public void ApplyAllTime(float input, [Default(true)] bool append, [Default(DefaultElementCount)]int elementCount, out float average, out float maximumValue, out float minimumValue)
        {
            // A non-positive size returns all zeros and leaves the buffer and write position
            // untouched.
            if (elementCount <= 0)
            {
                average = 0;
                minimumValue = 0;
                maximumValue = 0;
                return;
            }

            // Resizing restarts writing at slot 0, so samples stored before the resize stop
            // counting until they are overwritten.
            if (data.SliceCount != elementCount)
            {
                data.SliceCount = elementCount;
                writeOffset = 0;
            }

            if (append)
            {
                data[writeOffset++] = input;
            }

            // Only slots written since the last resize are read: after 3 appends into 10 slots,
            // elements is 3 and the seven unwritten slots are ignored.
            var elements = System.Math.Min(writeOffset, data.SliceCount);

            if (elements == 0)
            {
                average = 0;
                minimumValue = 0;
                maximumValue = 0;
                return;
            }

            // Min and max start at opposite extremes so that the first sample replaces both.
            maximumValue = float.MinValue;
            minimumValue = float.MaxValue;
            average = 0;

            for (var i = 0; i < elements; i++)
            {
                var current = data[i];
                minimumValue = minimumValue < current ? minimumValue : current;
                maximumValue = maximumValue > current ? maximumValue : current;
                average += current;
            }
            average = average/(float) elements;
        }

    }
}
