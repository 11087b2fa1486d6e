using SeldaVik.Core;
using SeldaVik.Core.Converters;

namespace SeldaVik.Runtime.Converters
{
    /// <summary>
    /// Empty subclasses give each conversion pair a concrete, non-generic type.
    /// </summary>
    public class IntToFloatConverterFactory : FuncConverterFactory<int, float>
    {
    }

    public class IntToDoubleConverterFactory : FuncConverterFactory<int, double>
    {
    }

    public class FloatToDoubleConverterFactory : FuncConverterFactory<float, double>
    {
    }
}
