namespace SeldaVik.Core.Maths.Filters
{
    /// <summary>
    /// Moves Current to Target along a straight ramp that takes FilterTimeInSeconds. A new target
    /// starts a new ramp from where Current is.
    /// </summary>
    public class LinearFilter
    {
        private float target;
        private float remaining;

        public LinearFilter()
        {
        }

        public LinearFilter(float value, float filterTimeInSeconds)
        {
            Create(0, value, filterTimeInSeconds);
        }

        /// <summary>
        /// Starts over resting at value. Time is the caller's clock; Step takes the seconds
        /// passed, so the filter needs no clock of its own.
        /// </summary>
        public void Create(float time, float value, float filterTimeInSeconds)
        {
            this.Current = value;
            this.target = value;
            this.remaining = 0;
            this.FilterTimeInSeconds = filterTimeInSeconds;
        }

        /// <summary>
        /// Sets filter time and target in one call; a changed target starts a new ramp.
        /// </summary>
        public void Update(float time, float target, float filterTimeInSeconds)
        {
            this.FilterTimeInSeconds = filterTimeInSeconds;
            this.Target = target;
        }

        public LinearFilterState State
        {
            get { return new LinearFilterState(this.Current); }
        }

        public float Current { get; private set; }

        public float FilterTimeInSeconds { get; set; }

        public float Target
        {
            get { return this.target; }
            set
            {
                if (value == this.target)
                    return;

                this.target = value;
                this.remaining = this.FilterTimeInSeconds;
            }
        }

        public void Step(float seconds)
        {
            if (this.remaining <= seconds)
            {
                this.Current = this.target;
                this.remaining = 0;
                return;
            }

            this.Current += (this.target - this.Current) * seconds / this.remaining;
            this.remaining -= seconds;
        }
    }
}
