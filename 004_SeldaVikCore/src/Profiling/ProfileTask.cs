/*
 * Times a named task with a Stopwatch started at construction and builds begin and completion log
 * lines. The extensions write these lines to a logger at Info severity.
 */
using System;
using System.Diagnostics;

namespace SeldaVik.Core.Profiling
{
    public struct ProfileTask
    {
        public string Name;

        /// <summary>
        /// Stopwatch is a reference type, so copies of this struct share one timer; when LogEnd
        /// stops its copy, the caller's timer stops too.
        /// </summary>
        private Stopwatch stopWatch;

        public ProfileTask(string name)
        {
            this.Name = name;
            this.stopWatch = Stopwatch.StartNew();
        }

        public void End()
        {
            stopWatch.Stop();
        }

        public TimeSpan Elapsed => stopWatch.Elapsed;

        public string BeginString => Name + " - begin";

        /// <summary>
        /// For example, a task named Load gives "Load - completed in : 12.5 ms ".
        /// </summary>
        public string EndString => Name + " - completed in : " + Elapsed.TotalMilliseconds.ToString() + " ms ";
    }

    public static class ProfileTaskExtensions
    {
        public static ProfileTask LogBegin(this ProfileTask task, ILogger logger)
        {
            logger.Log(NotificationSeverity.Info, task.BeginString);
            return task;
        }

        public static void LogEnd(this ProfileTask task, ILogger logger)
        {
            task.End();
            logger.Log(NotificationSeverity.Info, task.EndString);
        }
    }
}
