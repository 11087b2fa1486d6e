/*
 * Declares a per-node timing store that appends, removes, clears and reads back TimeSpan timings.
 */
using System;

using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Engine.Patch.Evaluation
{
    public interface INodeTimingRecorder
    {
        void AppendTiming(INode node);
        void RemoveTiming(INode node);

        void ClearTimings();

        TimeSpan GetTiming(INode node);
    }
}
