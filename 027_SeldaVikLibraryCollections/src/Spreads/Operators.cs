/*
 * Keeps per-instance state between calls to provide four spread operators. One substitutes a
 * single default value when a spread is empty. One flags ids that were absent on the previous
 * call. One keeps a bounded queue of recent float spreads and passes it to Flatten to fill a value
 * output and a bucket-size output. One records timestamped items and plays them back by elapsed
 * time. Results therefore depend on call history, and both the queue and the recorder drop their
 * oldest entries once over their limit.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SeldaVik.Library.Collections.Spreads
{
    #region Default, Filter, Sort
    [ServiceImporter()]
    public class DefaultIfempty<TItem>
    {
        /// <summary>
        /// Reused one-slot spread, so every empty input returns this same instance, and its slot is
        /// overwritten on the next empty call.
        /// </summary>
        Spread<TItem> defaultSpread = new Spread<TItem>(1);

        [Metadata("flt.library.collections.generic.defaultifempty", "DefaultIfEmpty", "Collections", SubCategory = "Generic", Author = "daldetro", HeaderKey = "LambdaProcessor"), Operator(false)]
        public Spread<TItem> DefaultEmpty(Spread<TItem> input, TItem defaultValue)
        {
            // Non-empty input is returned as-is, not copied.
            if (input.SliceCount > 0)
            {
                return input;
            }

            defaultSpread[0] = defaultValue;

            return defaultSpread;

        }
    }

    [Stateful()]
    public class FilterOperations
    {
        /// <summary>
        /// Ids from the previous call; it starts empty, so every id on the first call counts as
        /// new.
        /// </summary>
        Spread<int> lastFrame = new Spread<int>();

        [Metadata("flt.library.collections.int.newids", "NewIds", "Generic", SubCategory = "", Author = "daldetro", HeaderKey = "LambdaProcessor"), Operator(false)]
        public void NewIds(Spread<int> input, ref Spread<bool> isNew)
        {
            isNew.SliceCount = input.SliceCount;
            var inputBuffer = input.Buffer;
            var isNewBuffer = isNew.Buffer;
            var lastFrameBuffer = lastFrame.Buffer;


            for (int i = 0; i < input.SliceCount; i++)
	        {
		        // The search covers only lastFrame.SliceCount slices of its buffer; e.g. last
		        // [3,5] and input [5,7] give [false,true].
		        isNewBuffer[i] = Array.IndexOf(lastFrameBuffer, inputBuffer[i], 0, lastFrame.SliceCount) == -1;
	        }

            
            // Stored after the loop so the comparison above always uses the previous call's ids.
            lastFrame.AssignFrom(input);
        }
    }

    #endregion
    #region Temporal

    [ServiceImporter()]
    public class QueueOperations
    {
        List<Spread<float>> queue = new List<Spread<float>>();
        int currentFrameCount;

        [Metadata("flt.library.collections.value.queue", "Queue", "Value", SubCategory = "", Author = "daldetro", HeaderKey = "LambdaProcessor"), Operator(false)]
        public void Queue(
           Spread<float> input,
           bool insert,
           int frameCount,
           bool reset,
           ref Spread<float> output,
           ref Spread<int> outputBucketSize)
        {
            // A non-positive frameCount empties both outputs and leaves the queue untouched.
            if (frameCount <= 0)
            {
                output.SliceCount = 0;
                outputBucketSize.SliceCount = 0;
                return;
            }
            
            // A changed frameCount alone keeps queued entries; the trimming below removes at most
            // one entry per insert, so shrinking the count takes several inserts to settle.
            if (reset || currentFrameCount != frameCount)
            {
                if (reset) queue.Clear();
                currentFrameCount = frameCount;
                output.SliceCount = 0;
                outputBucketSize.SliceCount = 0;
            }

            if (insert)
            {
                //copy to a new spread, so the data is not referencing the original spread
                Spread<float> newSpread = new Spread<float>(input.SliceCount);
                
                for (int i = 0; i < input.SliceCount; i++)
	        	{
		                newSpread[i] = input[i];
	        	}

                // Newest frame goes to index 0, so the oldest sits at the end where it is removed.
                queue.Insert(0, newSpread);

                if (queue.Count > frameCount)
                {
                    queue.RemoveAt(queue.Count - 1);
                }
            }

            //aka Merge
            queue.Flatten(output, outputBucketSize);
        }
    }


#endregion

    #region TimeBase

    [Stateful()]
    public class RecordOperation<TItem>
    {
        /// <summary>
        /// Parallel lists: the same index in both holds one sample's time and value.
        /// </summary>
        List<float> queueTime = new(128);
        List<TItem> queueData = new(128);

        System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();

        [Metadata("flt.library.base.generics.record", "Record", "Generic", Author = "Seldavik", Help = "Pushes item into a queue")]
        [Operator(false)]
        public TItem Record(TItem input, bool record, float playtime, int  elementCount = 128, bool reset = false)
        {
            if (reset)
            {
                queueTime.Clear();
                queueData.Clear();
                stopWatch.Restart();
            }

            if (record) {
                // Timestamps are seconds since construction or the last reset.
                queueTime.Add((float)stopWatch.Elapsed.TotalSeconds);
                queueData.Add(input);
                // Oldest samples are dropped from the front of both lists together; an
                // elementCount of zero or less empties them right after adding.
                while (queueTime.Count > elementCount && queueTime.Count > 0)
                {
                    queueTime.RemoveAt(0);
                    queueData.RemoveAt(0);
                }
                return input;
            } else { 
                // With no samples, playback returns default(TItem).
                if (queueTime.Count == 0) return default;
                if (playtime < queueTime[0])
                {
                    return queueData[0];
                }

                // Returns the sample whose interval contains playtime, holding it without
                // interpolation; e.g. times [0, 0.5, 1.0] and playtime 0.7 return queueData[1].
                for (int i = 0; i < queueTime.Count - 1; i++)
                {
                    if (playtime >= queueTime[i] && playtime <= queueTime[i + 1])
                    {
                        return queueData[i];
                    }
                }
                // Playtime past the last timestamp holds the newest sample.
                return queueData.Last();
            }
        }
    }


    #endregion

}
