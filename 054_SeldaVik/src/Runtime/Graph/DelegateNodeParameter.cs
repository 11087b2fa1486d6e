/*
 * Presents a getter and setter pair as a node parameter with no stored value of its own: Value,
 * RawValue and the string forms all go through the delegates. A missing setter becomes a no-op and
 * marks the parameter non-exposable. String conversion comes from the converter when it handles T;
 * otherwise reading and writing strings do nothing and Persist gives an empty string.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Serialization;
using System;

namespace SeldaVik.Runtime.Graph
{
    public class DelegateNodeParameter<T> : INodeParameter<T>
    {
        private readonly PropertyMetadata propertyMetadata;
        private readonly Action<string> deserialize;
        private readonly Func<string> serialize;
        private Action<T> setValueAction;
        private Func<T> getValueAction;

        public PropertyMetadata Metadata => propertyMetadata;
        public Type ParameterType => typeof(T);

        public string Name => propertyMetadata.Name;

        public object RawValue => getValueAction();

        public string Persist => serialize();

        public void SetValueAsString(string value)
        {
            deserialize(value);
        }

        /// <summary>
        /// Setting Value only calls the setter; nothing in this class raises ValueChanged.
        /// </summary>
        public T Value { get => getValueAction(); set => setValueAction(value); }

        public event EventHandler ValueChanged;

        public bool HideInInspector { get; set; }
        public bool MarkedAsConnected => false;
        public string Category { get; set; }
        public bool NonExposable { get; set; } = false;

        public DelegateNodeParameter(PropertyMetadata propertyMetadata, Func<T> getValueAction, Action<T> setValueAction, StringParameterConverter stringConverter)
        {
            this.propertyMetadata = propertyMetadata;
            this.getValueAction = getValueAction;

            NonExposable = setValueAction == null;
            this.setValueAction = setValueAction != null ? setValueAction : (t) => { };

            if (stringConverter.CanSerialize(typeof(T)))
            {
                deserialize = stringConverter.GetDeserializer<T>(this);
                serialize = stringConverter.GetSerializer<T>(this);
            }
            else
            {
                deserialize = (s) => { };
                serialize = () => "";
            }
        }
    }
}
