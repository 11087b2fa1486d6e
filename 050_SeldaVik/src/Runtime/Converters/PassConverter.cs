/*
 * Acts as an identity converter: Convert hands back the input reference unchanged. The constructor
 * only records the warning flag and message that the ITypeConverter properties report, and it
 * rejects a null message up front.
 */
using SeldaVik.Core;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class PassConverter : ITypeConverter
    {
        #region Fields
        readonly string message;
        readonly bool warning;
        #endregion

        #region Constructors
        public PassConverter(string message, bool warning = false)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            this.message = message;
            this.warning = warning;
        }
        #endregion

        #region Methods
        public object Convert(object from)
        {
            return from;
        }
        #endregion

        #region Properties
        public bool Warning => warning;

        public string WarnMessage => message;
        #endregion
    }
}
