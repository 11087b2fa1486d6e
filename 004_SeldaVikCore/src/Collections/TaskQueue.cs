/*
 * Runs queued actions one at a time on a dedicated thread. Start launches the thread only from
 * Idle, and Push enqueues under a lock but throws while the queue is not running. The worker takes
 * one action per loop and sleeps about 10 ms when the queue is empty; after Stop clears the
 * running flag it drains what remains in Flushing state, then sets Idle, after which Start can
 * launch a new thread.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public enum TaskQueueState
    {
        Idle,
        Running,
        Flushing
    }

    /// <summary>
    /// A serial task queue that consumes a queue of actions.
    /// </summary>
    public sealed class TaskQueue
    {
        private Thread thread;
        private bool isRunning;
        private Queue<Action> actionQueue;
        private TaskQueueState state;
        public TaskQueueState State => this.state;

        private object rootSync = new object();

        public TaskQueue()
        {
            this.actionQueue = new Queue<Action>();
        }

        public int QueueSize => this.actionQueue.Count;

        public void Start()
        {
            if (this.state == TaskQueueState.Idle)
            {
                this.isRunning = true;
                this.state = TaskQueueState.Running;
                this.thread = new Thread(this.Run);
                this.thread.Start();
            }
        }

        public void Push(Action action)
        {
            // Throws before Start and after Stop, since both cases are decided by isRunning alone.
            if (!this.isRunning)
                throw new InvalidOperationException("Action queue is not running");
            
            lock (this.rootSync)
            {
                this.actionQueue.Enqueue(action);
            }
        }

        /// <summary>
        /// Stop de task queue. Threads wait for the end of task queue to finish otherwise
        /// it may make your application hang for a while.
        /// </summary>
        public void Stop()
        {
            // Only clears the flag and returns at once; the worker finishes its current action and
            // the flush on its own thread, and Stop does not wait or join.
            if (this.isRunning)
            {
                this.isRunning = false;
            }
        }

        private void Run()
        {
            while (this.isRunning)
            {
                // A no-op placeholder is invoked when nothing was dequeued, so one Invoke call
                // serves both cases.
                var nullAction = new Action(() => { });

                lock (this.rootSync)
                {
                    if (this.actionQueue.Count > 0)
                    {
                        nullAction = this.actionQueue.Dequeue();
                    }
                    else
                    {
                        // The sleep happens while holding the lock, so a Push during these 10 ms
                        // waits for it to end.
                        Thread.Sleep(10);
                    }
                }

                // The action runs outside the lock, so Push can enqueue while it executes; an
                // exception from it propagates out of Run and ends the worker.
                nullAction.Invoke();
            }

            // Remaining actions run in FIFO order before the state returns to Idle.
            this.state = TaskQueueState.Flushing;
            while (this.actionQueue.Count > 0)
            {
                Action act;
                lock (this.rootSync)
                {
                    act = this.actionQueue.Dequeue();
                }

                act.Invoke();
            }

            this.state = TaskQueueState.Idle;
        }
    }
}
