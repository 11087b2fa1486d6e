/*
 * Fills a run of a float array with one constant value.
 */
namespace SeldaVik.Core.Maths.Generators
{
    public static class UniformGenerator
    {
        public static void GenerateFloat(
            float value,
            float[] data,
            int writeOffset,
            int elementCount)
        {
            // Writes indices writeOffset through writeOffset + elementCount - 1; a count of zero
            // or less writes nothing.
            for (int i = 0; i < elementCount; ++i)
                data[i + writeOffset] = value;
        }
    }
}
