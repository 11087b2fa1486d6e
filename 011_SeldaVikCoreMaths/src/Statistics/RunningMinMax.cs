/*
 * Tracks the smallest and largest floats pushed so far, keeping only the two extremes rather than
 * the values themselves.
 */
namespace SeldaVik.Core.Maths.Statistics
{
    public class RunningMinMax
    {
        /// <summary>
        /// Seeding with a value counts it as already pushed.
        /// </summary>
        public RunningMinMax(float initial)
        {
            this.minimumValue = initial;
            this.maximumValue = initial;
        }

        /// <summary>
        /// Without a seed the extremes start inverted, so the first Push sets both; before it,
        /// MinimumValue reads float.MaxValue.
        /// </summary>
        public RunningMinMax()
        {
            this.minimumValue = float.MaxValue;
            this.maximumValue = float.MinValue;
        }


        public void Push(float value)
        {
            minimumValue = value < minimumValue ? value : minimumValue;
            maximumValue = value > maximumValue ? value : maximumValue;
        }

        public float MinimumValue
        {
            get { return minimumValue; }
        }
        public float MaximumValue
        {
            get { return maximumValue; }
        }

        private float minimumValue;
        private float maximumValue;

    }
}
