using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Waveforms
    /// </summary>
    [FunctionLibrary("Waves")]
    public static class Waves
    {
        /// <summary>
        /// Waveform types
        /// </summary>
        public enum WaveType
        {
            /// <summary>
            /// The wave selection in Wave compares against these members.
            /// </summary>
            Sine,
            Cosine,
            /// <summary>
            /// Output is 1 when positive else -1
            /// </summary>
            SquareSine,
            /// <summary>
            /// Output is 1 when positive else -1
            /// </summary>
            SquareCosine
        }

        /// <summary>
        /// Returns a waveform type value per input.
        /// </summary>
        /// <param name="input">Input</param>
        /// <param name="frequency">Frequency</param>
        /// <param name="phase">Phase offset</param>
        /// <param name="waveType">Output waveform type</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.base.waves","Wave","Value", Author ="Seldavik", Help = "Gets waveform value for a specific input")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float Wave(float input, float frequency = 1.0f, float phase = 0.0f, WaveType waveType = WaveType.Sine)
        {
            // Frequency scales the input before the phase is added, so the phase is in radians and
            // is not scaled. For example, input 2, frequency 3 and phase 1 give 7.
            input = input * frequency + phase;

            // Math.Sin and Math.Cos work in double and are cast to float. Any wave type not
            // matched below falls through to the square cosine branch.
            if (waveType == WaveType.Sine)
                return (float)Math.Sin(input);
            else if (waveType == WaveType.Cosine)
                return (float)Math.Cos(input);
            else if (waveType == WaveType.SquareSine)
            {
                // The test is strictly positive, so an exact zero, such as at input 0, gives -1
                // rather than 1.
                var output = (float)Math.Sin(input);
                return output > 0.0f ? 1.0f : -1.0f;
            }
            // This is reached for SquareCosine and for any other value. As in the square sine
            // branch, zero maps to -1.
            var o = (float)Math.Cos(input);
            return o > 0.0f ? 1.0f : -1.0f;
        }
    }
}
