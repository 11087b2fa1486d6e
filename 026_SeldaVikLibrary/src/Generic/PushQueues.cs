/*
 * Keeps a PushQueue of items across calls. It rebuilds the queue when the requested size changes
 * or reset is set, and otherwise pushes the input when append is true. The queue's Data is
 * returned on every call.
 */
using System.Collections.Generic;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
	public class PushQueues<TItem>{
        /// <summary>
        /// Starts at capacity 10, matching the default elementCount, so the first call with default
        /// arguments does not rebuild.
        /// </summary>
        PushQueue<TItem> queue = new PushQueue<TItem>(10);

        [Metadata("flt.library.base.generics.pushqueue", "PushQueue", "Generic",
        Author = @"Seldavik",
        Help = "Pushes item into a queue")]
        [Operator(false)]
        public IReadOnlyList<TItem> PushQueue(TItem input, bool append, int elementCount = 10, bool reset = false){
            // A rebuild replaces the queue and skips the push, so input sent with append on that
            // call is dropped; e.g. changing elementCount from 10 to 5 returns the new queue's
            // data without the input.
            if (queue.Data.Length != elementCount || reset){
                queue = new PushQueue<TItem>(elementCount);
            }
            else{
                if (append){
                    queue.Push(input);
                }
            }
            return queue.Data;
        }
	}
}
