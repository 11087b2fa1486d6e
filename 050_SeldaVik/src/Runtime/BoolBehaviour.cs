namespace SeldaVik.Runtime
{
    /// <summary>
    /// Values for bool parameter behaviours for UI controls.
    /// </summary>
    public enum BoolBehaviour
    {
        /// <summary>
        /// Switches off after the user input. 
        /// </summary>
        Press,
        /// <summary>
        /// A stateful switch.
        /// </summary>
        Toggle,
        /// <summary>
        /// Switches off after an evaluation cycle. Useful for checkbox operations without repeating nature.
        /// </summary>
        Bang
    }
}
