namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Editor orders of the pin categories, handed to PropertyMetadata as its order.
    /// </summary>
    public static class PropertyCategory
    {
        /// <summary>
        /// Plain value pins, listed first.
        /// </summary>
        public const int Value = 0;
    }
}
