/*
 * Eases a rotation toward a target at a steady angular speed. Setting Target restarts a countdown
 * of FilterTimeInSeconds, and each Step slerps Current by the share of that countdown the step
 * uses, snapping to Target once the countdown runs out.
 */
using SharpDX;

namespace SeldaVik.Core.Maths.Filters
{
    /// <summary>
    /// Turns Current to Target along the great arc (slerp) in FilterTimeInSeconds. A new target
    /// starts a new turn from where Current is.
    /// </summary>
    public class SphericalFilter
    {
        private Quaternion target;
        private float remaining;

        public SphericalFilter(Quaternion value, float filterTimeInSeconds)
        {
            this.Current = value;
            this.target = value;
            this.FilterTimeInSeconds = filterTimeInSeconds;
        }

        public Quaternion Current { get; private set; }

        public float FilterTimeInSeconds { get; set; }

        public Quaternion Target
        {
            get { return this.target; }
            set
            {
                // An equal target keeps the running countdown instead of restarting it.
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

            // Moving seconds / remaining of the arc left keeps the speed even: with 0.5 s left, a
            // 0.1 s step covers a fifth of the arc and leaves 0.4 s.
            this.Current = Quaternion.Slerp(this.Current, this.target, seconds / this.remaining);
            this.remaining -= seconds;
        }
    }
}
