/*
 * Presents a sink pin as a node parameter so an inspector can show and edit the pin's default
 * value. Reads come from the pin's value and writes go to its default, and persistence goes
 * through the string converter when it can handle T. Connection state drives MarkedAsConnected and
 * NonExposable, while category, visibility and name are fixed or taken from the pin.
 */
using System;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Graph.Interface
{
    public class PinInspectorController<T> : INodeParameter<T>, IStringType, IBoolBehaviour
    {
        private readonly GenericDataSinkPin<T> pin;
        private readonly StringParameterConverter stringConverter;

        public StringType StringType { get; private set; }

        public Func<Tuple<string, string>[]> ChoicesSelector { get; set; }

        public string FileFilter { get; set; }

        public void SetType(StringType type)
        {
            this.StringType = type;
        }

        public BoolBehaviour Behaviour { get; private set; }
        public void SetBehaviour(BoolBehaviour boolType)
        {
            Behaviour = boolType;
        }

        public PinInspectorController(StringParameterConverter stringConverter, GenericDataSinkPin<T> pin)
        {
            StringType = StringType.String;
            Behaviour = BoolBehaviour.Bang;
            this.pin = pin;
            this.stringConverter = stringConverter;
            FileFilter = "";
        }

        public T Value
        {
            // Setting writes through SetDefault, so the stored value is the pin's default rather
            // than a field of this controller.
            get { return pin.Value; } set { pin.SetDefault(value); }
        }


        public Type ParameterType { get { return typeof(T); } }

        public string Persist
        {
            get 
            {
                if (stringConverter.CanSerialize(typeof(T)))
                {
                    // A new serializer is built on each read; a type the converter cannot handle
                    // persists as an empty string.
                    return stringConverter.GetSerializer<T>(this)();
                }
                else
                {
                    return "";
                }
            }
        }

        public void SetValueAsString(string value)
        {
            // Input for an unsupported type is dropped silently.
            if (stringConverter.CanSerialize(typeof(T)))
            {
                stringConverter.GetDeserializer<T>(this)(value);
            }
        }

        public bool HideInInspector
        {
            get { return false; }
            // The setter is ignored, so the controller is never hidden.
            set { }
        }

        public bool MarkedAsConnected { get { return pin.IsConnected; } }

        /// <summary>
        /// A connected pin reports itself as non-exposable, so ExposedParameterFactory returns null
        /// for it.
        /// </summary>
        public bool NonExposable { get { return pin.IsConnected; } set { } }
        /// <summary>
        /// Fixed category; assignments are ignored.
        /// </summary>
        public string Category { get { return "Pin"; } set { } }

        public string Name { get { return pin.Name; } }

        private PropertyMetadata metadata;

        /// <summary>
        /// Made from the pin's name on first read, so limits and attributes set on it stay.
        /// </summary>
        public PropertyMetadata Metadata => metadata ?? (metadata = new PropertyMetadata(pin.Name, 0));

        protected void RaiseValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

        public event EventHandler ValueChanged;

        public object RawValue
        {
            get { return pin.Value; }
        }
    }

}
