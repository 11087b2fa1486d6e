using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Commands
{
    /// <summary> Handles addition and removal of commands queue and targets. Commands are executed in
    /// a sequence as they added when calling ExecuteCommands method in a single frame of application
    /// lifetime. This dispatcher must always be called in a single main thread.  </summary>
    /// ------------------------------------------------------------------------
    public class RuntimeCommandDispatcher
    {
        /// <summary>
        /// Targets are read and written without the lock, so attaching, detaching and executing
        /// must all happen on the main thread.
        /// </summary>
        private readonly Dictionary<Guid, object> commandTargets = new Dictionary<Guid, object>();
        private readonly object syncRoot = new object();

        // commands are to be gathered from multiple threads, so we need
        // a thread synchronization primitive
        private Queue<CommandBundle> commandQueue = new Queue<CommandBundle>();

        public void AttachCommandTarget(Guid uniqueId, object commandTarget)
        {
            if (commandTarget == null)
            {
                throw new ArgumentNullException(nameof(commandTarget));
            }

            // A duplicate id throws instead of replacing the existing target.
            if (this.commandTargets.ContainsKey(uniqueId))
            {
                throw new InvalidOperationException("Command targets already contains unique id");
            }

            this.commandTargets[uniqueId] = commandTarget;
        }

        public void DetachCommandTarget(Guid uniqueId)
        {
            // Removing an id that was never attached does nothing.
            this.commandTargets.Remove(uniqueId);
        }

        public object GetCommandTarget(Guid uid)
        {
            // Throws KeyNotFoundException when no target is attached under the id.
            return this.commandTargets[uid];
        }

        public void AppendBundle(CommandBundle bundle)
        {
            if (bundle == null)
            {
                throw new ArgumentNullException(nameof(bundle));
            }

            // Only the queue is shared across threads. Producers lock just long enough to enqueue.
            lock (syncRoot)
            {
                this.commandQueue.Enqueue(bundle);
            }
        }

        public void ExecuteCommands()
        {
            // The lock is held while every bundle runs, so appending from another thread blocks
            // until the whole queue is drained. A command that appends a bundle from this same
            // thread gets it run in this same call, because the lock is re-entrant and the loop
            // checks the count again.
            lock (syncRoot)
            {
                while (this.commandQueue.Count > 0)
                {
                    CommandBundle commandBundle = this.commandQueue.Dequeue();
                    // An unknown target id throws KeyNotFoundException. The bundles still queued
                    // behind it stay queued for the next call.
                    commandBundle.Execute((uniqueId) => this.commandTargets[uniqueId]);
                }
            }
        }
    }
}
