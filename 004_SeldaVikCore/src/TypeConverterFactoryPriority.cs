namespace SeldaVik.Core
{
    /// <summary>
    /// Priority levels for converter factories, from High down to Weak.
    /// </summary>
    public enum TypeConverterFactoryPriority
    {
        High,
        Default,
        Low,
        Weak
    }
}
