/*
 * Exposes a few runtime and process facilities as library nodes: an exception's message,
 * garbage-collector counters, starting a process, and sleeping the calling thread.
 * ExceptionMessage maps a null exception to an empty message. The GC, process and sleep functions
 * do their work only when their bool input is true and otherwise return zeros or do nothing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Sys
{
    [FunctionLibrary("Exceptions")]
    public static class Exceptions
    {
        [Metadata("flt.library.base.system.exception.message", "Message", "Exception", SubCategory = "", Author = "Seldavik") ]
        [Slicewise(false)]
        [Operator(false)]
        public static void ExceptionMessage(Exception exception, out string message)
        {
            if(exception != null)
                message = exception.Message;
            else
                message = "";
        }
    }

    [FunctionLibrary("GC Utils")]
    public static class GCUtils
    {
        [Metadata("flt.library.base.system.gc.collections", "CollectionCount", "System", SubCategory = "GC", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void CollectionCount(bool enabled, out int gen0, out int gen1, out int gen2)
        {
            if(enabled)
            {
                // These counts are cumulative since the process started, so collections per
                // interval come from the difference between successive readings.
                gen0 = GC.CollectionCount(0);
                gen1 = GC.CollectionCount(1);
                gen2 = GC.CollectionCount(2);
            }
            else
            {
                gen0 = 0;
                gen1 = 0;
                gen2 = 0;
            }
        }

        [Metadata("flt.library.base.system.gc.totalmemory", "TotalMemory", "System", SubCategory = "GC", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static int GetTotalMemory(bool enabled, bool forceCollection)
        {
            if(enabled)
            {
                // GC.GetTotalMemory returns a long byte count, and the unchecked cast to int wraps
                // once the heap passes int.MaxValue bytes. Setting forceCollection to true lets
                // the call wait for a collection first, which can stall the caller.
                return (int)GC.GetTotalMemory(forceCollection);
            }
            else
            {
                return 0;
            }
        }
    }

    [FunctionLibrary("Process Nodes")]
    public static class ProcessNodes
    {
        [Metadata("flt.library.base.system.process.start", "StartProcess", "System", Author = "Seldavik")]
        [Slicewise(true)]
        [Operator(true)]
        public static void Start(string path, [BoolBehaviour(BoolBehaviour.Bang)] bool doStart)
        {
            if(doStart)
            {
                // Starts a new process on every call where doStart is true, with an empty argument
                // string; the returned Process object is discarded.
                var process = Process.Start(path, "");
            }
        }
    }

    [FunctionLibrary("GC Utils")]
    public static class ThreadNodes
    {
        [Metadata("flt.library.base.system.threading.sleep", "Sleep", "System", Author = "Seldavik")]
        [Slicewise(true)]
        [Operator(true)]
        public static void Sleep(bool enabled, int timeInMilliseconds)
        {
            if(enabled)
            {
                // Blocks the calling thread. A value of 0 yields the rest of the time slice, -1
                // waits indefinitely, and any other negative value throws
                // ArgumentOutOfRangeException.
                Thread.Sleep(timeInMilliseconds);
            }
        }
    }
}
