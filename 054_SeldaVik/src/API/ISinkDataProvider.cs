namespace SeldaVik.API
{
    /// <summary>
    /// Lets a node hand out a typed value to whatever reads it.
    /// </summary>
    public interface ISinkDataProvider<T>
    {
        /// <summary>
        /// Get Function Return value if any
        /// </summary>
        T Value { get; }

    }

}
