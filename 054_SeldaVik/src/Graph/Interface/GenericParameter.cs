/*
 * A typed parameter that stores its value, raises ValueChanged only on a real change, and persists
 * through string converters picked once in the constructor.
 */
using SeldaVik.API;
using SeldaVik.Runtime.Serialization;
using System;

namespace SeldaVik.Graph.Interface
{
    public class GenericParameter<T> : AbstractParameter, INodeParameter<T>
    {
        private Action<string> deserialize;
        private Func<string> serialize;
        private T val;

        public override Type ParameterType { get { return typeof(T); } }

        public GenericParameter(StringParameterConverter stringConverter)
        {
            if (stringConverter.CanSerialize(typeof(T)))
            {
                // Both delegates are bound to this parameter; for a type the converter cannot
                // serialize, Persist yields an empty string and SetValueAsString does nothing.
                deserialize = stringConverter.GetDeserializer<T>(this);
                serialize = stringConverter.GetSerializer<T>(this);
            }
            else
            {
                deserialize = s=>{ };
                serialize = () => { return ""; };
            }
        }

        public Type ValueType
        {
            get { return typeof(T); }
        }

        public override object RawValue
        {
            get { return Value; }
        }

        public virtual T Value
        {
            get { return val; }
            set {
                // Null is ignored, and an equal value is still stored. Example: setting 3 over 3
                // stores it but raises no event.
                if (value == null) return;
                bool hasChanged = !value.Equals(val);
                val = value;
                if (hasChanged) RaiseValueChanged();
            }
        }

        public override string Persist
        {
            get { return serialize(); }
        }

        public override void SetValueAsString(string value)
        {
            deserialize(value);
        }
    }
}
