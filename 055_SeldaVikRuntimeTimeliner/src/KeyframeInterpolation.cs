namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Linear is member zero and therefore the default value. Inserting or reordering members
    /// renumbers every later one.
    /// </summary>
    public enum KeyframeInterpolation
    {
        // High-level.
        Linear,

        Point,

        // Different value of exponent.
        Quadratic,

        Cubic,

        Quartic,

        Quintic,

        // Different function
        Sinusoidal,

        Exponential,

        Circular,

        Elastic,

        Back,

        Bounce,

        // Smoothstep
        SmoothStep,

        SmootherStep,

        // Holds the previous key's value (added last, so the saved numbers of the others stay).
        PreviousValue
    }
}
