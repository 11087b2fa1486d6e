/*
 * Declares a pre-evaluation step and per-input checks for laziness and pending updates.
 */
namespace SeldaVik.Runtime
{
    public interface ILazyEvaluator
    {
        void PreEvaluate();

        bool IsLazy(object inputObject);

        bool NeedsUpdate(object inputObject);
    }
}
