/*
 * Collects actions from any thread and runs them in push order on Flush. Both methods lock the
 * same object, so another thread's Push waits until a running Flush ends, while actions pushed by
 * the flushing thread itself run in that same Flush.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections { 
    public sealed class ActionQueue
    {
        private Queue<Action> actionQueue = new Queue<Action>();
        private object rootSync = new Object();

        public int Count { get { return actionQueue.Count; } }

        public void Push(Action action)
        {
            if (action == null) throw new ArgumentNullException("action");

            lock (rootSync)
            {
                actionQueue.Enqueue(action);
            }
        }

        public void Flush()
        {
            lock (rootSync)
            {
                while (actionQueue.Count > 0)
                {
                    var action = actionQueue.Dequeue();
                    action();
                }
            }
        }
    }
}
