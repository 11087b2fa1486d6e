namespace SeldaVik.Core.Maths.Filters
{
    /// <summary>
    /// The three settings of the 1€ filter (Casiez, Roussel and Vogel, CHI 2012). A filter keeps a
    /// reference to its properties, so a change applies from its next step.
    /// </summary>
    public class OneEuroFilterProperties
    {
        /// <summary>
        /// Cutoff frequency (Hz) used while the signal is still: lower removes more jitter.
        /// </summary>
        public float MinimumCutoff = 1.0f;

        /// <summary>
        /// Beta: how much the cutoff rises with speed, which lowers lag on fast moves.
        /// </summary>
        public float SlopeCutoff = 0.7f;

        /// <summary>
        /// Cutoff frequency (Hz) of the low-pass on the derivative.
        /// </summary>
        public float DerivativeCutoff = 1.0f;
    }
}
