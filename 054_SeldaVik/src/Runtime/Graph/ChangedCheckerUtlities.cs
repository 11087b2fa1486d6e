using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Called from compiled evaluation blocks to test and store a set of change checkers.
    /// </summary>
    public static class ChangedCheckerUtlities
    {
        /// <summary>
        /// True when at least one checker reports a change since its value was last saved.
        /// </summary>
        public static bool AnyChanged(IChangedChecker[] checkers)
        {
            for (int i = 0; i < checkers.Length; i++)
            {
                if (checkers[i].IsChanged) return true;
            }
            return false;
        }

        public static void SaveAll(IChangedChecker[] checkers)
        {
            for (int i = 0; i < checkers.Length; i++)
            {
                checkers[i].SaveValue();
            }
        }
    }
}
