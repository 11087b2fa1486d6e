/*
 * Typed node parameter that holds a value with its PropertyMetadata and raises ValueChanged when a
 * set changes it. It turns the value into text and back through delegates obtained from a
 * StringParameterConverter in the constructor. For types the converter cannot serialize, the
 * delegates ignore loads and give an empty result on save.
 */
using System;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Serialization;

namespace SeldaVik.Runtime.Graph
{
    public class NodeParameter<T> : INodeParameter<T>
    {
        private readonly PropertyMetadata propertyMetadata;
        private readonly Action<string> deserialize;
        private readonly Func<string> serialize;
        private T value;

        public PropertyMetadata Metadata { get { return propertyMetadata; } }

        public Type ParameterType
        {
            get { return typeof(T); }
        }

        public string Name { get { return propertyMetadata.Name; } }

        public object RawValue
        {
            get { return value; }
        }

        public string Persist { get { return serialize(); } }
        public void SetValueAsString(string value)
        {
            deserialize(value);
        }


        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                // For reference types a null is ignored, so this setter cannot clear a value. For
                // value types the test is always false.
                if (value == null) return;
                // Uses the new value's Equals, computed before storing. With 5 stored, setting 5
                // raises nothing, and setting 6 raises ValueChanged once the field already holds
                // 6.
                var changed = !value.Equals(this.value);
                this.value = value;

                if (changed)
                    ValueChanged?.Invoke(this, new EventArgs());

            }
        }

        public event EventHandler ValueChanged;

        public bool HideInInspector { get; set; }

        public bool MarkedAsConnected => false;

        public string Category { get; set; }

        public bool NonExposable { get; set; }

        public NodeParameter(PropertyMetadata propertyMetadata, T defaultValue, StringParameterConverter stringConverter)
        {
            this.propertyMetadata = propertyMetadata;
            this.value = defaultValue;

            if (stringConverter.CanSerialize(typeof(T)))
            {
                // Both delegates are obtained by passing this instance to the converter.
                this.deserialize = stringConverter.GetDeserializer<T>(this);
                this.serialize = stringConverter.GetSerializer<T>(this);
            }
            else
            {
                this.deserialize = (s) => { };
                this.serialize = () => "";
            }
        }
    }
}
