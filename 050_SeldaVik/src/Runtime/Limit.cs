using SeldaVik.Core;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Optional pin metadata bounding the value of a parameter.
    /// </summary>
    public class Limit<T> : ILimit<T>
    {
        public T MinimumValue { get; private set; }
        public T MaximumValue { get; private set; }
        public bool IsMinimumBounded { get; private set; }
        public bool IsMaximumBounded { get; private set; }

        /// <summary>
        /// Bounded on both sides, from minimumValue to maximumValue.
        /// </summary>
        public static Limit<T> Range(T minimumValue, T maximumValue)
        {
            return new Limit<T>
            {
                MinimumValue = minimumValue,
                MaximumValue = maximumValue,
                IsMinimumBounded = true,
                IsMaximumBounded = true
            };
        }
    }
}
