/*
 * A parameter whose Value reads through a getter delegate on each access instead of the stored
 * field.
 */
using SeldaVik.Runtime.Serialization;
using System;

namespace SeldaVik.Graph.Interface
{
    using Runtime;

    public class PropertyParameter<T> : GenericParameter<T>, IPropertyParameter
    {
        private readonly Func<T> getproperty;
        private readonly Action<T> setproperty;

        public PropertyParameter(StringParameterConverter stringConverter, Func<T> getproperty, Action<T> setproperty) : base(stringConverter)
        {
            this.getproperty = getproperty;

            // A null setter becomes a no-op.
            this.setproperty = setproperty ?? (t => { });
        }

        public void Update()
        {

        }

        /// <summary>
        /// Only the getter is overridden, so assignments still go through GenericParameter's setter
        /// and its stored field.
        /// </summary>
        public override T Value
        {
            get
            {
                return getproperty();
            }
        }        
    }
}
