/*
 * Minimum and maximum values, each with a flag saying whether it bounds.
 */
namespace SeldaVik.Core
{
    public interface ILimit<T>
    {
        T MinimumValue { get; }
        T MaximumValue { get; }
        bool IsMinimumBounded { get; }
        bool IsMaximumBounded { get; }
    }
}
