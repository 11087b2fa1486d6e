/*
 * Records profiling events in memory using Stopwatch timestamps. PushEvent opens a range on a
 * stack, PopEvent closes the most recent one and stores it, and MarkEvent stores a single point in
 * time. Ranges must be pushed and popped in nested order; PopEvent on an empty stack throws
 * InvalidOperationException from Stack.Pop.
 */
using SeldaVik.Core.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SeldaVik.Core.Profiling
{
    public sealed class CpuProfiler : IProfiler
    {
        private struct RangeEventData
        {
            public ProfilerEventData Data;
            public TimeSpan StartTime;
            public TimeSpan EndTime;

            /// <summary>
            /// Duration of a range, valid only once PopEvent has set EndTime.
            /// </summary>
            public TimeSpan Elapsed => EndTime - StartTime;
        }

        private struct MarkEventData
        {
            public ProfilerEventData Data;
            public TimeSpan Time;
        }

        private Stack<RangeEventData> inFlightEvents = new Stack<RangeEventData>();

        private StructList<MarkEventData> markerEvents = new StructList<MarkEventData>();

        private StructList<RangeEventData> rangeEvents = new StructList<RangeEventData>();

        private Dictionary<int, string> categories = new Dictionary<int, string>();

        public void MarkEvent(ref ProfilerEventData e)
        {
            markerEvents.Add(new MarkEventData()
            {
                Data = e,
                Time = new TimeSpan(Stopwatch.GetTimestamp())
            });
        }

        /// <summary>
        /// Returns the nesting depth left after the pop, e.g. 0 after closing the outermost range.
        /// </summary>
        public int PopEvent()
        {
            var inflightEvent = inFlightEvents.Pop();
            inflightEvent.EndTime = new TimeSpan(Stopwatch.GetTimestamp());
            rangeEvents.Add(inflightEvent);
            return inFlightEvents.Count;
        }

        public int PushEvent(ref ProfilerEventData e)
        {
            inFlightEvents.Push(new RangeEventData()
            {
                Data = e,
                StartTime = new TimeSpan(Stopwatch.GetTimestamp())
            });
            // Returns the depth including the new range, so the first push returns 1.
            return inFlightEvents.Count;
        }

        public void SetCategoryName(int id, string name)
        {
            categories[id] = name;
        }
    }
}
