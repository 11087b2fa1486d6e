/*
 * Reports the result of a node scan as the list of assemblies that failed to load; an empty list
 * means no failures.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime
{
    public class NodeListerScanResult
    {
        public readonly IReadOnlyList<string> FailedAssemblyLoads;

        public NodeListerScanResult(IReadOnlyList<string> failedAssemblyLoads)
        {
            // A null list is rejected, so FailedAssemblyLoads is never null.
            if (failedAssemblyLoads == null)
                throw new ArgumentNullException("failedAssemblyLoads");
            this.FailedAssemblyLoads = failedAssemblyLoads;
        }

        public static NodeListerScanResult NoError
        {
            // Each access returns a new result with an empty list.
            get { return new NodeListerScanResult(new string[0]); }
        }
    }
}
