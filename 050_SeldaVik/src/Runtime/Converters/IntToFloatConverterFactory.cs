/*
 * Defines three widening converter factories, each passing its conversion lambda to
 * FuncConverterFactory.
 */
using SeldaVik.Core;

namespace SeldaVik.Runtime.Converters
{
    /// <summary>
    /// Subclasses give each widening conversion pair a concrete, non-generic type.
    /// </summary>
    public class IntToFloatConverterFactory : FuncConverterFactory<int, float>
    {
        /// <summary>
        /// Implicit int to float can round large values; for example, 16777217 becomes 16777216.0f.
        /// </summary>
        public IntToFloatConverterFactory() : base(i => i)
        {
        }
    }

    /// <summary>
    /// Every int value fits exactly in a double.
    /// </summary>
    public class IntToDoubleConverterFactory : FuncConverterFactory<int, double>
    {
        public IntToDoubleConverterFactory() : base(i => i)
        {
        }
    }

    public class FloatToDoubleConverterFactory : FuncConverterFactory<float, double>
    {
        public FloatToDoubleConverterFactory() : base(f => f)
        {
        }
    }
}
