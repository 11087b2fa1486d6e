/*
 * Converts any value to text through its ToString method, reporting the warning flag and message
 * given at construction.
 */
using SeldaVik.Core;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class ToStringConverter : ITypeConverter
    {
        #region Fields
        readonly string message;
        readonly bool warning;

        #endregion

        #region Constructors
        public ToStringConverter(string message, bool warning = false)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            this.message = message;
            this.warning = warning;
        }
        #endregion

        #region Methods
        public object Convert(object from)
        {
            // A null input throws NullReferenceException here; a boxed 42 yields "42".
            return from.ToString();
        }
        #endregion

        #region Properties
        public bool Warning => warning;
        public string WarnMessage => message;
        #endregion
    }
}
