/*
 * Defines a profiler that records nested ranges and single marks, each described by a message and
 * a numeric category id.
 */
namespace SeldaVik.Core.Profiling
{
    public interface IProfiler
    {
        int PushEvent(ref ProfilerEventData e);

        int PopEvent();

        void MarkEvent(ref ProfilerEventData e);

        void SetCategoryName(int id, string name);
    }

    public struct ProfilerEventData
    {
        public string Message;

        public int CategoryId;
    }
}
