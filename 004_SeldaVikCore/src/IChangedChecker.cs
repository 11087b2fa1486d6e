/*
 * Change flag read by the SpreadUtilities change helpers, plus a SaveValue call.
 */
namespace SeldaVik.Core
{
    public interface IChangedChecker
    {
        bool IsChanged { get; }

        void SaveValue();
    }
}
