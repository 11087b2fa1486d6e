/*
 * Builds, splits, converts and compares TimeSpan values for timing logic. Most functions are
 * direct wrappers over TimeSpan arithmetic and properties. BetweenTimeSpan and Crossover derive
 * state from a current time measured against a window or a single reference point.
 */
using System;


using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Timing
{
    [FunctionLibrary("TimeSpan")]
	public static class TimespanOperators
	{

        [Metadata("flt.library.timing.timespan.create", "TimeSpan", "Create", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static TimeSpan CreateTimeSpan(int days, int hours, int minutes, int seconds, int milliseconds)
        {
            // Out-of-range components are normalized, so 0 days and 25 hours give 1 day and 1
            // hour; a total beyond TimeSpan's range throws ArgumentOutOfRangeException.
            return new TimeSpan(days, hours, minutes, seconds, milliseconds);
        }

        [Metadata("flt.library.timing.timespan.split", "TimeSpan", "Split", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void SplitTimespan(TimeSpan Input, out int Days, out int Hours, out int Minutes, out int Seconds, out int Milliseconds)
        {
            // These are components, not totals: 90 minutes splits into Hours 1 and Minutes 30, and
            // a negative span gives negative components.
            Days = Input.Days;
            Hours = Input.Hours;
            Minutes = Input.Minutes;
            Seconds = Input.Seconds;
            Milliseconds = Input.Milliseconds;
        }

        [Metadata("flt.library.timing.timespan.totalmilliseconds", "TotalMilliseconds", "TimeSpan", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float TotalMilliSeconds(TimeSpan input)
        {
            // Narrowing the double total to float keeps about seven significant digits, so spans
            // of several hours lose sub-millisecond resolution.
            return (float)input.TotalMilliseconds;
        }

        [Metadata("flt.library.timing.timespan.totalseconds", "TotalSeconds", "TimeSpan", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float TotalSeconds(TimeSpan input)
        {
            return (float)input.TotalSeconds;
        }

        [Metadata("flt.library.timing.timespan.add", "+", "TimeSpan", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static TimeSpan AddTimespan(TimeSpan input1, TimeSpan input2)
        {
            // TimeSpan addition and subtraction throw OverflowException if the result leaves
            // TimeSpan's range.
            return input1 + input2;
        }

        [Metadata("flt.library.timing.timespan.subtract", "-", "TimeSpan", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static TimeSpan SubtractTimespan(TimeSpan input1, TimeSpan input2)
        {
            return input1 - input2;
        }

        [Metadata("flt.library.timing.timespan.between", "Between", "TimeSpan", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void BetweenTimeSpan(TimeSpan current, TimeSpan startTime, TimeSpan endTime, out bool output, out TimeSpan elapsed, out float progress)
        {
            // Before the window: nothing has elapsed and progress is 0.
            if (current < startTime)
            {
                elapsed = new TimeSpan(0);
                progress = 0;
                output = false;
            }
            else if (current > endTime)
            {
                // After the window: elapsed is fixed at the window length and progress at 1, while
                // output is false again.
                elapsed = endTime - startTime;
                progress = 1;
                output = false;
            }
            else
            {

                // This branch is reached when startTime <= current <= endTime, so both ends count
                // as inside. With start 2 s and current 3 s, elapsed is 1 s, and the three times
                // go to ValueMap.MapClamp in milliseconds with the range 0 to 1.
                output = true;
                elapsed = current - startTime;
                progress = ValueMap.MapClamp((float)current.TotalMilliseconds, (float)startTime.TotalMilliseconds, (float)endTime.TotalMilliseconds, 0, 1);

            }
        }

        [Metadata("flt.library.timing.timespan.crossover", "CrossOver", "TimeSpan", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void Crossover(TimeSpan current, TimeSpan reference, out bool crossed, out TimeSpan overtime)
        {

            var Diff = current - reference;

            // Only a strictly positive difference counts as crossed. With reference 3 s, current 5
            // s gives crossed true and overtime 2 s, while current 3 s or 2 s gives false and zero
            // overtime.
            crossed = Diff.TotalMilliseconds > 0 ? true : false;

            overtime = crossed ? Diff : new TimeSpan(0);

        }
    }
}
