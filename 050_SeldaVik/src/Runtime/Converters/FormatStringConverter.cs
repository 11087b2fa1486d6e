/*
 * Converts a value to its ToString text and exposes a string parameter named "Format" for
 * configuration. A warning flag and message are fixed at construction. The constructor creates
 * that parameter through the given factory, and Parameters yields it as the only entry.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Converters
{
    public class FormatStringConverter : IConfigurableTypeConverter
    {
        private IParameter<string> formatString;

        private readonly string message;
        private readonly bool warning;

        public FormatStringConverter(IParameterFactory parameterFactory, string message, bool warning = false)
        {
            if (parameterFactory == null)
                throw new ArgumentNullException("parameterFactory");

            // The message may be empty but not null; the double and float factories pass an empty
            // string.
            if (message == null)
                throw new ArgumentNullException("message");

            formatString = parameterFactory.Create<string>("Format");
            this.message = message;

            this.warning = warning;
        }

        public object Convert(object from)
        {
            // A null input throws NullReferenceException here.
            return from.ToString();
        }

        public bool Warning
        {
            get
            {
                return warning;
            }
        }

        public string WarnMessage
        {
            get
            {
                return message;
            }
        }

        /// <summary>
        /// This is an iterator, so every enumeration yields the same parameter object created in
        /// the constructor.
        /// </summary>
        public IEnumerable<IParameter> Parameters
        {
            get
            {
                yield return formatString;
            }
        }
    }
}
