/*
 * Provides extension helpers that wrap delegates into GraphicsCommand values and push them to an
 * IGraphicsCommandEncoder, plus five encoders that differ in when a command's Task runs against
 * their Direct3D11GraphicsContext. The immediate encoders run each task inside PushCommand, the
 * queued encoders store commands and run them in push order on Flush, and the thread encoder hands
 * them to a background thread and makes Flush wait for it. The WithReport variants bracket each
 * task with Begin and End calls on every observer, tagged with a running command index. Group and
 * split-command calls reach observers only in ImmediateGraphicsCommandEncoderWithReport; the other
 * encoders ignore them.
 */
using SharpDX.Direct3D11;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class IGraphicsCommandEncoderExtensions
    {
        /// <summary>
        /// Wraps the command object's Execute method as the task, so running the task calls back
        /// into that object; the Id is Guid.Empty.
        /// </summary>
        public static void PushBaseCommand(this IGraphicsCommandEncoder encoder, IGraphicsCommand command)
        {
            var gc = new GraphicsCommand
            {
                Id = System.Guid.Empty,
                Name = command.Name,
                Task = new GraphicsCommandDelegate(command.Execute)
            };
            encoder.PushCommand(ref gc);
        }

        public static void PushGroupNameOnly(this IGraphicsCommandEncoder encoder, string name)
        {
            // The id is Guid.Empty, so only the name tells groups apart.
            var gcg = new GraphicsCommandGroup(Guid.Empty, name);
            encoder.PushGroup(ref gcg);
        }

        public static void EnqueueRenderCommandDelegate(this IGraphicsCommandEncoder encoder, string name,
            GraphicsCommandDelegate action)
        {
            var gc = new GraphicsCommand
            {
                Id = Guid.Empty,
                Name = name,
                Task = action
            };
            encoder.PushCommand(ref gc);
        }

        /// <summary>
        /// The encoder is flushed after the push, so a queued or threaded encoder has run the task
        /// (and everything queued before it) before the value is returned.
        /// </summary>
        public static T EnqueueReadbackTask<T>(this IGraphicsCommandEncoder encoder, string name,
            Func<Direct3D11.Direct3D11GraphicsContext, T> func)
        {
            // The task lambda captures retVal and assigns it when it runs, which is why the value
            // is only meaningful once the task has executed.
            T retVal = default(T);
            var gc = new GraphicsCommand
            {
                Id = Guid.Empty,
                Name = name,
                Task = ctx =>
                {
                    retVal = func(ctx);
                }
            };
            encoder.PushCommand(ref gc);
            (encoder as IGraphicsCommandProcessor)?.Flush();
            // With an immediate encoder the task has already run inside PushCommand, so retVal is
            // set even though its Flush is empty; an encoder that defers tasks and is not an
            // IGraphicsCommandProcessor returns default(T) here.
            return retVal;
        }

        /// <summary>
        /// Unlike EnqueueReadbackTask this does not flush, so with a queued or threaded encoder the
        /// action runs later.
        /// </summary>
        public static void EnqueueReadbackCommand(this IGraphicsCommandEncoder encoder, string name,
            Action<Direct3D11.Direct3D11GraphicsContext> action)
        {
            var gc = new GraphicsCommand
            {
                Id = Guid.Empty,
                Name = name,
                Task = ctx =>
                {
                    action(ctx);
                }
            };
            encoder.PushCommand(ref gc);
        }
    }

    /// <summary>
    /// Runs every command synchronously on the calling thread inside PushCommand; nothing is
    /// buffered, so Flush and the group and split methods have nothing to do.
    /// </summary>
    public sealed class ImmediateGraphicsCommandEncoder : IGraphicsCommandEncoder, IGraphicsCommandProcessor
    {
        private Direct3D11.Direct3D11GraphicsContext graphicsContext;

        public ImmediateGraphicsCommandEncoder(Direct3D11.Direct3D11GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        public void Flush()
        {
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {
        }

        public void PopGroup()
        {
        }

        public void BeginSplitCommand(ref GraphicsCommandGroup commandGroup)
        {
        }

        public void EndSplitCommand(ref GraphicsCommandGroup commandGroup)
        {
        }

        public void BeginSplitCommand(ref GraphicsCommand command)
        {
        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {
        }

        public void PushCommand(ref GraphicsCommand command)
        {
            command.Task(graphicsContext);
        }
    }

    /// <summary>
    /// Runs commands synchronously like ImmediateGraphicsCommandEncoder, but notifies observers
    /// around each task and forwards group begin and end calls, so observers see commands nested
    /// inside groups.
    /// </summary>
    public sealed class ImmediateGraphicsCommandEncoderWithReport : IGraphicsCommandEncoder, IGraphicsCommandProcessor
    {
        private Direct3D11.Direct3D11GraphicsContext graphicsContext;
        private List<IGraphicsCommandObserver> observers;

        /// <summary>
        /// One counter serves both plain and split commands, so each gets a distinct index in call
        /// order, starting at 0.
        /// </summary>
        long currentCommandIndex = 0;

        /// <summary>
        /// Keeps the index allocated in BeginSplitCommand so that EndSplitCommand reports the same
        /// index to observers.
        /// </summary>
        private Dictionary<Guid, long> splitCommandsInFlight = new Dictionary<Guid, long>();

        public ImmediateGraphicsCommandEncoderWithReport(Direct3D11.Direct3D11GraphicsContext graphicsContext,
            List<IGraphicsCommandObserver> observers)
        {
            this.graphicsContext = graphicsContext;
            this.observers = observers;
        }

        public void Flush()
        {
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {
            for (var i = 0; i < observers.Count; i++)
                observers[i].BeginGroup(ref commandGroup);
        }

        public void PopGroup()
        {
            for (var i = 0; i < observers.Count; i++)
                observers[i].EndGroup();
        }

        
        public void BeginSplitCommand(ref GraphicsCommand command)
        {
            long commandIndex = currentCommandIndex++;

            for (var i = 0; i < observers.Count; i++)
                observers[i].Begin(this.graphicsContext, commandIndex, ref command);

            // Dictionary.Add throws if a split command with the same Id is already in flight, e.g.
            // two commands that both carry Guid.Empty, as the extension helpers create.
            splitCommandsInFlight.Add(command.Id, commandIndex);
        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {
            // An End without a matching Begin is ignored and not reported to observers.
            if (splitCommandsInFlight.ContainsKey(command.Id))
            {
                long commandIndex = splitCommandsInFlight[command.Id];

                for (var i = 0; i < observers.Count; i++)
                    observers[i].End(this.graphicsContext, commandIndex, ref command);

                splitCommandsInFlight.Remove(command.Id);
            }
        }

        public void PushCommand(ref GraphicsCommand command)
        {
            // Example: after two earlier pushes this command gets index 2, and both its Begin and
            // End calls receive 2.
            long commandIndex = currentCommandIndex++;

            for (var i = 0; i < observers.Count; i++)
                observers[i].Begin(this.graphicsContext, commandIndex, ref command);

            // If the task throws, the End notifications are skipped and the exception propagates
            // to the caller.
            command.Task(graphicsContext);
            
            for (var i = 0; i < observers.Count; i++)
                observers[i].End(this.graphicsContext, commandIndex, ref command);
        }
    }

    /// <summary>
    /// Stores commands in a list and runs them in push order only on Flush, on whichever thread
    /// calls Flush.
    /// </summary>
    public sealed class QueuedGraphicsCommandEncoder : IGraphicsCommandEncoder, IGraphicsCommandProcessor
    {
        private Direct3D11.Direct3D11GraphicsContext graphicsContext;

        private List<GraphicsCommand> commands = new List<GraphicsCommand>();

        public QueuedGraphicsCommandEncoder(Direct3D11.Direct3D11GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {
        }

        public void PopGroup()
        {
        }

        public void BeginSplitCommand(ref GraphicsCommand command)
        {
        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {
        }

        public void Flush()
        {
            for (var i = 0; i < commands.Count; i++)
            {
                commands[i].Task(graphicsContext);
            }
            // The loop re-reads Count on each pass, so commands pushed by a task during Flush also
            // run before the list is cleared.
            commands.Clear();
        }

        public void PushCommand(ref GraphicsCommand command)
        {
            commands.Add(command);
        }
    }

    /// <summary>
    /// Queues commands like QueuedGraphicsCommandEncoder; observers are notified at Flush time, so
    /// indexes follow execution order within each flush.
    /// </summary>
    public sealed class QueuedGraphicsCommandEncoderWithReport : IGraphicsCommandEncoder, IGraphicsCommandProcessor
    {
        private Direct3D11.Direct3D11GraphicsContext graphicsContext;
        private List<IGraphicsCommandObserver> observers;

        long currentCommandIndex = 0;

        private List<GraphicsCommand> commands = new List<GraphicsCommand>();

        public QueuedGraphicsCommandEncoderWithReport(Direct3D11.Direct3D11GraphicsContext graphicsContext,
            List<IGraphicsCommandObserver> observers)
        {
            this.graphicsContext = graphicsContext;
            this.observers = observers;
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {
        }

        public void PopGroup()
        {
        }

        public void BeginSplitCommand(ref GraphicsCommand command)
        {
        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {
        }

        public void Flush()
        {
            for (var i = 0; i < commands.Count; i++)
            {
                // Copied to a local because an element read through the list indexer cannot be
                // passed by ref.
                var cmd = commands[i];

                long commandIndex = currentCommandIndex++;

                for (var o = 0; o < observers.Count; o++)
                    observers[o].Begin(this.graphicsContext, commandIndex, ref cmd);

                cmd.Task(graphicsContext);

                for (var o = 0; o < observers.Count; o++)
                    observers[o].End(this.graphicsContext, commandIndex, ref cmd);
            }
            commands.Clear();
        }

        public void PushCommand(ref GraphicsCommand command)
        {
            commands.Add(command);
        }
    }

    /// <summary>
    /// Runs commands on one dedicated background thread in push order, so tasks and observer calls
    /// happen off the pushing thread; the command index and observer calls are used only by that
    /// worker.
    /// </summary>
    public sealed class ThreadCollectionCommandEncoderWithReport : IGraphicsCommandEncoder, IGraphicsCommandProcessor, IDisposable
    {
        private Direct3D11.Direct3D11GraphicsContext graphicsContext;
        private List<IGraphicsCommandObserver> observers;

        /// <summary>
        /// BlockingCollection uses a ConcurrentQueue by default, giving first-in first-out order
        /// between the pushing threads and the worker.
        /// </summary>
        BlockingCollection<GraphicsCommand> commands = new BlockingCollection<GraphicsCommand>();

        long currentCommandIndex = 0;

        /// <summary>
        /// Number of commands pushed but not yet finished by the worker.
        /// </summary>
        private int pendingCommands = 0;

        private System.Threading.Thread thr;

        /// <summary>
        /// Cleared by Dispose; the worker checks it before each TryTake, so it stops after the
        /// command in progress.
        /// </summary>
        private bool isRunning = false;

        public ThreadCollectionCommandEncoderWithReport(Direct3D11.Direct3D11GraphicsContext graphicsContext,
            List<IGraphicsCommandObserver> observers)
        {
            this.graphicsContext = graphicsContext;
            this.observers = observers;
            // As a background thread, the worker does not keep the process alive if Dispose is
            // never called.
            thr = new System.Threading.Thread(Run) { IsBackground = true };
            isRunning = true;
            thr.Start();
        }

        private void Run()
        {
            while (isRunning)
            {
                GraphicsCommand cmd;
                // TryTake without a timeout returns at once, so the loop keeps polling while the
                // queue is empty instead of blocking.
                if (commands.TryTake(out cmd))
                {
                    try
                    {
                        ApplyCommand(ref cmd);
                    }
                    finally
                    {
                        // Decrementing in finally keeps Flush from waiting forever when a task
                        // throws; the exception still propagates out of Run.
                        System.Threading.Interlocked.Decrement(ref pendingCommands);
                    }
                }
            }
        }

        private void ApplyCommand(ref GraphicsCommand command)
        {
            // Not synchronized, because only the worker thread calls ApplyCommand.
            long commandIndex = currentCommandIndex++;

            for (var i = 0; i < observers.Count; i++)
                observers[i].Begin(this.graphicsContext, commandIndex, ref command);

            command.Task(graphicsContext);

            for (var i = 0; i < observers.Count; i++)
                observers[i].End(this.graphicsContext, commandIndex, ref command);
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {
        }

        public void PopGroup()
        {
        }

        public void BeginSplitCommand(ref GraphicsCommand command)
        {
        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {
        }

        /// <summary>
        /// Spins until the worker has finished every queued command.
        /// </summary>
        public void Flush()
        {
            while (System.Threading.Volatile.Read(ref pendingCommands) > 0);
        }

        public void PushCommand(ref GraphicsCommand command)
        {
            // Incremented before Add so the worker never decrements a count that has not yet been
            // raised, which could let Flush see zero while a command is still pending.
            System.Threading.Interlocked.Increment(ref pendingCommands);
            commands.Add(command);
        }

        public void Dispose()
        {
            // Only ends the worker loop; commands still queued are not run, and the thread is not
            // joined.
            this.isRunning = false;
        }
    }
}
