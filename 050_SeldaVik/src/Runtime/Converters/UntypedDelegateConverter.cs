/*
 * Adapts a Func<object, object> to ITypeConverter: Convert invokes the delegate, and the warning
 * flag and message come from the constructor. The implicit and explicit reflection factories use
 * it to wrap the delegate from CreateUntypedConverter.
 */
using SeldaVik.Core;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class UntypedDelegateConverter : ITypeConverter
    {
        #region Fields
        readonly string message;
        readonly bool warning;
        readonly Func<object, object> converterFunc;
        #endregion

        #region Constructors
        public UntypedDelegateConverter(Func<object, object> converterFunc, string message, bool warning = false)
        {
            // Both the delegate and the message are required, though an empty message is allowed.
            if (converterFunc == null) throw new ArgumentNullException(nameof(converterFunc));
            if (message == null) throw new ArgumentNullException(nameof(message));

            this.message = message;
            this.warning = warning;
            this.converterFunc = converterFunc;
        }
        #endregion

        #region Methods
        public object Convert(object from)
        {
            return converterFunc(from);
        }
        #endregion 
        
        #region Properties
        public bool Warning => warning;
        public string WarnMessage => message;
        #endregion
    }
}
