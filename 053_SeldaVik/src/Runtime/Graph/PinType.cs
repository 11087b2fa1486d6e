namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Type of Pin
    /// </summary>
    public enum PinType
    {
        /// <summary>
        /// Data pins are the only kind followed by the dependency walks.
        /// </summary>
        Data,
        /// <summary>
        /// Ignored by the dependency walks and by data pin traversal.
        /// </summary>
        Event
    }
}
