/*
 * Fans each log message out to every attached sink, in attach order, under one lock shared with
 * attaching and detaching, so the sink list never changes mid-broadcast.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Application
{
    public sealed class CompositeLogger : ILogger, ILogSource
    {
        private readonly List<ILogEventSink> loggerEventSinks = new List<ILogEventSink>();
        private readonly object syncRoot = new object();

        public void Log(NotificationSeverity severity,string message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            // Sinks run while the lock is held, so a slow sink delays other threads' logging and
            // attach or detach calls.
            lock (this.syncRoot)
            {
                for (var i = 0; i < this.loggerEventSinks.Count; i++)
                {
                    this.loggerEventSinks[i].Push(severity,message);
                }
            }
        }

        void ILogSource.AttachSink(ILogEventSink sink)
        {
            if (sink == null)
                throw new ArgumentNullException("sink");

            // The list allows duplicates: a sink attached twice gets each message twice, and one
            // DetachSink removes one entry.
            lock (this.syncRoot)
                this.loggerEventSinks.Add(sink);
        }

        void ILogSource.DetachSink(ILogEventSink sink)
        {
            if (sink == null)
                throw new ArgumentNullException("logger");

            lock (this.syncRoot)
                this.loggerEventSinks.Remove(sink);
        }
    }
}
