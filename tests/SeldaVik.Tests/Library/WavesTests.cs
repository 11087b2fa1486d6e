/*
 * Checks that Waves.Wave multiplies the input by the frequency and adds the phase before shaping,
 * and how the square sine behaves at zero.
 */
using SeldaVik.Library.Maths;
using Xunit;

namespace SeldaVik.Tests.Library
{
    public class WavesTests
    {
        [Fact]
        public void WaveScalesInputByFrequencyThenAddsPhase()
        {
            // 2 * 3 + 1 = 7 radians.
            Assert.Equal((float)System.Math.Sin(7), Waves.Wave(2, 3, 1, Waves.WaveType.Sine), 5);
            // At an input of zero the square sine reads -1, not 0 or 1.
            Assert.Equal(-1f, Waves.Wave(0, 1, 0, Waves.WaveType.SquareSine));
        }
    }
}
