/*
 * Timing recorder that records nothing: appending, removing and clearing do no work, and every
 * node reports a zero TimeSpan.
 */
using System;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Engine.Patch.Evaluation
{
    public class NullNodeTimingRecoreder : INodeTimingRecorder
    {
        public void AppendTiming(INode node)
        {
            //do nothing
        }

        public void RemoveTiming(INode node)
        {
            //do nothing
        }

        public TimeSpan GetTiming(INode node)
        {
            return new TimeSpan(0);
        }

        public void ClearTimings()
        {
            //do nothing

        }
    }
}
