/*
 * Base for named node parameters: it holds inspector flags and metadata, and leaves type, value
 * and string persistence to subclasses. Subclasses announce value changes through
 * RaiseValueChanged.
 */
using System;

namespace SeldaVik.Graph.Interface
{
    using API;
    using Runtime;
    using Runtime.Graph;

    public abstract class AbstractParameter : INodeParameter
    {
        /// <summary>
        /// Always false here, unlike PinInspectorController, which mirrors its pin's connection.
        /// </summary>
        public bool MarkedAsConnected => false;

        private PropertyMetadata metadata;

        /// <summary>
        /// Made from Name on first read, so limits and attributes set on it stay with the parameter.
        /// </summary>
        public PropertyMetadata Metadata => metadata ?? (metadata = new PropertyMetadata(Name, 0));

        public string Category { get; set; }

        public string Name { get; set; }

        public bool HideInInspector { get; set; }

        public bool NonExposable { get; set; }

        public virtual bool UdpOnly => false;

        public event EventHandler ValueChanged;

        protected void RaiseValueChanged()
        {
            // The sender is the parameter itself, so one handler can serve several parameters.
            ValueChanged?.Invoke(this, new EventArgs());
        }

        public abstract Type ParameterType { get; }

        public abstract string Persist { get; }

        public abstract void SetValueAsString(string value);

        public abstract object RawValue { get; }
    }
}
