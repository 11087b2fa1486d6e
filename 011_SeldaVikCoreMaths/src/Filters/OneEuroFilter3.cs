using SharpDX;

namespace SeldaVik.Core.Maths.Filters
{
    /// <summary>
    /// The 1€ filter on a 3D point, in its vector form: the cutoff grows with the length of the
    /// filtered velocity, so all three axes are smoothed alike.
    /// </summary>
    public class OneEuroFilter3
    {
        private readonly OneEuroFilterProperties properties;
        private bool started;
        private Vector3 value;
        private Vector3 derivative;

        public OneEuroFilter3(OneEuroFilterProperties properties)
        {
            this.properties = properties;
        }

        public Vector3 CurrentValue
        {
            get { return this.value; }
        }

        /// <summary>
        /// Filters one sample taken at the given rate (samples per second). The first sample is
        /// taken as it is.
        /// </summary>
        public void Step(Vector3 input, float rate)
        {
            if (!this.started)
            {
                this.value = input;
                this.derivative = Vector3.Zero;
                this.started = true;
                return;
            }

            Vector3 rawDerivative = (input - this.value) * rate;
            this.derivative += OneEuroFilter.Alpha(rate, this.properties.DerivativeCutoff) * (rawDerivative - this.derivative);

            float cutoff = this.properties.MinimumCutoff + this.properties.SlopeCutoff * this.derivative.Length();
            this.value += OneEuroFilter.Alpha(rate, cutoff) * (input - this.value);
        }
    }
}
