/*
 * Implements IProfiler with methods that record nothing; push and pop always report a depth of
 * zero.
 */
namespace SeldaVik.Core.Profiling
{
    public sealed class NullProfiler : IProfiler
    {
        public void MarkEvent(ref ProfilerEventData e)
        {
        }

        public int PopEvent()
        {
            return 0;
        }

        public int PushEvent(ref ProfilerEventData e)
        {
            return 0;
        }

        public void SetCategoryName(int id, string name)
        {
        }
    }
}
