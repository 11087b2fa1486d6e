using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{
    /// <summary>
    /// A simple thread-safe queue for objects implementing the IDisposable interface.
    /// Collects disposable through the Push method, and disposes all the commited ones by calling Flush.
    /// </summary>
    public sealed class DisposeQueue
    {
        private object syncRoot = new Object();
        private Queue<IDisposable> disposeQueue = new Queue<IDisposable>();

        /// <summary>
        /// Pushes a given disposable instance to the queue for lazy disposal.
        /// </summary>
        /// <param name="disposable"></param>
        public void Push(IDisposable disposable)
        {
            if (disposable == null) throw new ArgumentNullException("disposable");

            lock (syncRoot)
            {
                disposeQueue.Enqueue(disposable);
            }
        }

        /// <summary>
        /// Calls Dispose on all commited disposeables.
        /// </summary>
        public void Flush()
        {
            lock (syncRoot)
            {
                while (disposeQueue.Count > 0)
                {
                    var item = disposeQueue.Dequeue();
                    item.Dispose();
                }
            }
        }
    }
}
