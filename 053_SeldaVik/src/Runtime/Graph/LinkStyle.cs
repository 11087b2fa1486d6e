namespace SeldaVik.Runtime.Graph
{
    public enum LinkStyle
    {
        /// <summary>
        /// The link is drawn as a line between the source and sink pin.
        /// </summary>
        Line,
        /// <summary>
        /// The link is drawn as a Bezier curve between the source and sink pin.
        /// </summary>
        Bezier,
        /// <summary>
        /// Drawn between the two nodes rather than between the pins.
        /// </summary>
        LineNodeToNode
    }
}
