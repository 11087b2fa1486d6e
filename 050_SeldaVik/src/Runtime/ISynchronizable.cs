/*
 * Declares a Sync call and whether syncing should always happen.
 */
namespace SeldaVik.Runtime
{
    public interface ISynchronizable
    {
        bool AlwaysSync { get; }
        void Sync();
    }
}
