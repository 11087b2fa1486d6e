/*
 * Supplies converters from double to string. CanConvert accepts only that exact type pair.
 * CreateConverter returns a new FormatStringConverter built from the stored parameter factory,
 * with an empty message and the warning flag off.
 */
using SeldaVik.Core;
using System;

namespace SeldaVik.Runtime.Converters
{
    [SeldaVik.Core.Attributes.Ignore]
    public class DoubleToStringConverterFactory : ITypeConverterFactory
    {
        private readonly IParameterFactory parameterFactory;

        public DoubleToStringConverterFactory(IParameterFactory parameterFactory)
        {
            if (parameterFactory == null)
                throw new ArgumentNullException("parameterFactory");

            this.parameterFactory = parameterFactory;
        }

        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(double) && to == typeof(string);
        }

        /// <summary>
        /// The type arguments are not checked here, so every pair gives the same kind of converter.
        /// </summary>
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new FormatStringConverter(parameterFactory, "", false);
        }
    }
}
