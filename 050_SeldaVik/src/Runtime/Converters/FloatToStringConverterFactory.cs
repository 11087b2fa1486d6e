/*
 * Supplies converters from float to string. CanConvert accepts only that exact type pair.
 * CreateConverter builds a fresh FormatStringConverter from the held parameter factory, with an
 * empty message and no warning.
 */
using SeldaVik.Core;
using System;

namespace SeldaVik.Runtime.Converters
{
    [SeldaVik.Core.Attributes.Ignore]
    public class FloatToStringConverterFactory : ITypeConverterFactory
    {
        private readonly IParameterFactory parameterFactory;

        public FloatToStringConverterFactory(IParameterFactory parameterFactory)
        {
            if (parameterFactory == null)
                throw new ArgumentNullException("parameterFactory");

            this.parameterFactory = parameterFactory;
        }

        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(float) && to == typeof(string);
        }

        /// <summary>
        /// The from and to arguments are ignored, so each call returns an equivalent converter.
        /// </summary>
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new FormatStringConverter(parameterFactory, "", false);
        }
    }
}
