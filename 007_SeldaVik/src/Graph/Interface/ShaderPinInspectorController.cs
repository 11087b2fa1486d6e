/*
 * Presents a shader sink pin as an inspector parameter of type T. The editable Value is stored
 * locally and is separate from the pin's own value, which only RawValue returns. Persist and
 * SetValueAsString hand the controller to the string converter, which reads or writes it only when
 * T is serializable. The parameter hides itself while the pin is connected.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Graph.Interface;
using SeldaVik.API.Graph;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public class ShaderPinInspectorController<T> : IShaderPinController, INodeParameter<T>
    {
        private readonly GenericDataSinkPin<ShaderLink<T>> pin;
        private readonly StringParameterConverter stringConverter;
        /// <summary>
        /// Local value edited from the inspector; setting it does not raise ValueChanged.
        /// </summary>
        private T value;

        public IDataSinkPinInstance Pin
        {
            get
            {
                return pin;
            }
        }

        public ShaderPinInspectorController(StringParameterConverter stringConverter, GenericDataSinkPin<ShaderLink<T>> pin)
        {
            this.pin = pin;
            this.stringConverter = stringConverter;
        }

        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public Type ParameterType
        {
            get
            {
                return typeof(T);
            }
        }

        public string Persist
        {
            get
            {
                if (stringConverter.CanSerialize(typeof(T)))
                {
                    return stringConverter.GetSerializer(this).Invoke();
                }
                else
                {
                    // Types the converter cannot handle persist as an empty string, and
                    // SetValueAsString then ignores any input for them.
                    return "";
                }
            }
        }

        public void SetValueAsString(string value)
        {
            if (stringConverter.CanSerialize(typeof(T)))
            {
                stringConverter.GetDeserializer(this).Invoke(value);
            }
        }

        public bool HideInInspector
        {
            get
            {
                // Hidden exactly while the pin is connected; assignments are ignored, as they are
                // for NonExposable and Category.
                return pin.IsConnected;
            }
            set
            {
            }
        }

        public bool NonExposable
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string Category
        {
            get
            {
                return "Pin";
            }
            set
            {
            }
        }

        public bool MarkedAsConnected { get { return pin.IsConnected; } }

        private PropertyMetadata metadata;

        /// <summary>
        /// Built lazily on first access from the pin name and 0, then reused.
        /// </summary>
        public PropertyMetadata Metadata => metadata ?? (metadata = new PropertyMetadata(pin.Name, 0));

        public string Name
        {
            get
            {
                return pin.Name;
            }
        }

        protected void RaiseValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }

        public event EventHandler ValueChanged;


        public object RawValue
        {
            // Reads from the pin itself rather than from the locally stored Value.
            get { return pin.Value; }
        }
    }
}
