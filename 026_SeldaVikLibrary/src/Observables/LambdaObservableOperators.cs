/*
 * Turns push-based IObservable streams into values a caller can pull on each evaluation. Each of
 * the three classes subscribes itself as the observer when first given an observable. Whenever a
 * different observable instance arrives, it disposes the old subscription and subscribes again.
 * OnNext stores incoming items in one of three ways: all of them as a batch, only the latest, or
 * in a queue. The pull method reads from that store, completion and errors are ignored, and
 * Dispose ends the subscription and forgets the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Observables
{
    /// <summary>
    /// Collects every item pushed since the previous call to Last and hands them out as one batch.
    /// </summary>
    [Stateful]
    public class ObservableConcat<TItem> : IObserver<TItem>, IDisposable
    {
        /// <summary>
        /// Guards lastItems, because OnNext runs on whatever thread the observable pushes from,
        /// while Last reads and clears the list on the caller's thread.
        /// </summary>
        object syncRoot = new Object();

        List<TItem> lastItems = new List<TItem>();

        IObservable<TItem> currentObservable;
        IDisposable observerDisposable;

        public void OnCompleted()
        {
            
        }

        public void OnError(Exception error)
        {
            
        }

        public void OnNext(TItem value)
        {
            lock (syncRoot)
            {
                lastItems.Add(value);
            }
        }

        [Metadata("flt.library.base.observables.concat", "Concat", "Observable", Author = "Seldavik", Help = "Stores the last observed value, and return a list with all of them every time this is asked")]
        [Operator(false)]
        public IReadOnlyList<TItem> Last(IObservable<TItem> observable)
        {
            // Reference comparison: passing the same instance again keeps the existing
            // subscription and its buffered items. Passing null before any subscription skips this
            // block and returns the empty buffer.
            if (observable != currentObservable)
            {
                if (observerDisposable != null)
                {
                    observerDisposable.Dispose();
                    observerDisposable = null;
                }

                currentObservable = observable;
                observerDisposable = currentObservable.Subscribe(this);
            }

            lock (syncRoot)
            {
                // Copying and clearing under one lock hands each item to exactly one call. For
                // example, pushes a and b followed by Last give [a, b], and the next Last gives []
                // unless more items arrive.
                var res = lastItems.ToList();
                lastItems.Clear();
                return res;
            }
        }

        public void Dispose()
        {
            if (observerDisposable != null)
            {
                observerDisposable.Dispose();
                observerDisposable = null;
            }
            currentObservable = null;

            lock (syncRoot)
            {
                lastItems.Clear();
            }
        }
    }

    /// <summary>
    /// Keeps only the most recent pushed item and returns it on every call, repeating it until a
    /// newer one arrives.
    /// </summary>
    [Stateful]
    public class ObservableLast<TItem> : IObserver<TItem>, IDisposable
    {
        IObservable<TItem> currentObservable;
        IDisposable observerDisposable;
        /// <summary>
        /// Holds default(TItem) until the first OnNext. It is not reset when the observable changes
        /// or on Dispose, so a new source reports the previous source's last item until it pushes
        /// its own.
        /// </summary>
        TItem lastItem;

        public void OnCompleted()
        {

        }

        public void OnError(Exception error)
        {

        }

        public void OnNext(TItem value)
        {
            lastItem = value;
        }

        [Metadata("flt.library.base.observables.last", "Last", "Observable", Author = "Seldavik", Help = "Stores the last observed value")]
        [Operator(false)]
        public TItem Last(IObservable<TItem> observable)
        {
            if (observable != currentObservable)
            {
                if (observerDisposable != null)
                {
                    observerDisposable.Dispose();
                    observerDisposable = null;
                }

                currentObservable = observable;
                observerDisposable = currentObservable.Subscribe(this);
            }

            return lastItem;
        }

        public void Dispose()
        {
            if (observerDisposable != null)
            {
                observerDisposable.Dispose();
                observerDisposable = null;
            }
            currentObservable = null;
        }
    }

    /// <summary>
    /// Buffers pushed items in arrival order and releases one per Dequeue call.
    /// </summary>
    [Stateful]
    public class ObservableQueue<TItem> : IObserver<TItem>, IDisposable
    {
        object syncRoot = new Object();
        /// <summary>
        /// Unbounded: items pile up here until they are dequeued or cleared.
        /// </summary>
        Queue<TItem> currentQueue = new Queue<TItem>();

        IObservable<TItem> currentObservable;
        IDisposable observerDisposable;

        public void OnCompleted()
        {
            
        }

        public void OnError(Exception error)
        {
            
        }

        public void OnNext(TItem value)
        {
            lock (syncRoot)
            {
                currentQueue.Enqueue(value);
            }
        }

        [Metadata("flt.library.base.observables.queue", "Queue", "Observable", Author = "Seldavik", Help = "Returns elements one by one once asked, returns false and default if queue is empty. Note that queue is infinite")]
        [Operator(false)]
        public bool Dequeue(IObservable<TItem> observable, bool clearQueue, out TItem item, out int queueSize)
        {
            if (observable != currentObservable)
            {
                if (observerDisposable != null)
                {
                    observerDisposable.Dispose();
                    observerDisposable = null;
                }

                currentObservable = observable;
                observerDisposable = currentObservable.Subscribe(this);
            }
            // Clearing happens before the dequeue attempt below. That attempt then finds the queue
            // empty and returns false, unless another push lands between the two locks.
            if (clearQueue)
            {
                lock (syncRoot)
                {
                    currentQueue.Clear();
                }
            }

            lock (syncRoot)
            {
                // queueSize reports how many items remain after this removal; with three queued,
                // the call returns the first item and queueSize 2.
                if (currentQueue.Count > 0)
                {
                    item = currentQueue.Dequeue();
                    queueSize = currentQueue.Count;
                    return true;
                }

                // On an empty queue the method returns false with default(TItem), so callers must
                // check the result before using item.
                item = default(TItem);
                queueSize = 0;
                return false;
            }
        }

        public void Dispose()
        {
            if (observerDisposable != null)
            {
                observerDisposable.Dispose();
                observerDisposable = null;
            }
            currentObservable = null;
        }
    }
}
