namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Moves Current to Target along a straight ramp that takes FilterTimeInSeconds. A new target
    /// starts a new ramp from where Current is.
    /// </summary>
    public class LinearFilter
    {
        private float target;
        private float remaining;

        public LinearFilter(float value, float filterTimeInSeconds)
        {
            this.Current = value;
            this.target = value;
            this.FilterTimeInSeconds = filterTimeInSeconds;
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
