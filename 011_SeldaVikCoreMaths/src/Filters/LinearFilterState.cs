/*
 * A read-only snapshot of a LinearFilter's value, built by its State property from Current.
 */
namespace SeldaVik.Core.Maths.Filters
{
    /// <summary>
    /// Where a LinearFilter stands.
    /// </summary>
    public struct LinearFilterState
    {
        /// <summary>
        /// Fixed when the snapshot is taken; later filter steps don't change it.
        /// </summary>
        public readonly float CurrentPosition;

        public LinearFilterState(float currentPosition)
        {
            this.CurrentPosition = currentPosition;
        }
    }
}
