using System;

namespace SeldaVik.Core.Maths.Filters
{
    /// <summary>
    /// The 1€ filter (Casiez, Roussel and Vogel, CHI 2012): a first-order low-pass whose cutoff
    /// grows with the filtered speed of the signal, mincutoff + beta * |dx|.
    /// </summary>
    public class OneEuroFilter
    {
        private readonly OneEuroFilterProperties properties;
        private bool started;
        private float value;
        private float derivative;

        public OneEuroFilter(OneEuroFilterProperties properties)
        {
            this.properties = properties;
        }

        public float CurrentValue
        {
            get { return this.value; }
        }

        /// <summary>
        /// Filters one sample taken at the given rate (samples per second, 1/dt). The first
        /// sample is taken as it is, with a derivative of zero.
        /// </summary>
        public void Step(float input, float rate)
        {
            if (!this.started)
            {
                this.value = input;
                this.derivative = 0;
                this.started = true;
                return;
            }

            float rawDerivative = (input - this.value) * rate;
            this.derivative += Alpha(rate, this.properties.DerivativeCutoff) * (rawDerivative - this.derivative);

            float cutoff = this.properties.MinimumCutoff + this.properties.SlopeCutoff * Math.Abs(this.derivative);
            this.value += Alpha(rate, cutoff) * (input - this.value);
        }

        public float Filter(float input, float rate)
        {
            Step(input, rate);
            return this.value;
        }

        /// <summary>
        /// Smoothing factor of a low-pass with the given cutoff: 1 / (1 + tau / Te), where
        /// tau = 1 / (2 pi cutoff) and Te = 1 / rate.
        /// </summary>
        internal static float Alpha(float rate, float cutoff)
        {
            float tau = 1.0f / (2.0f * (float)Math.PI * cutoff);
            return 1.0f / (1.0f + tau * rate);
        }
    }
}
