/*
 * Converter contract with a warning flag and message, and a factory that reports whether a
 * source-to-target type pair is supported and creates converters for it.
 */
namespace SeldaVik.Core
{
    using System;

    public interface ITypeConverter
    {
        object Convert(object source);

        bool Warning { get; }

        string WarnMessage { get; }
    }

    public interface ITypeConverterFactory
    {
        bool CanConvert(Type sourceType, Type targetType);

        ITypeConverter CreateConverter(Type sourceType, Type targetType);
    }
}
