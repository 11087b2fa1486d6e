using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Serialization;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// An int parameter holding the index of an element of its enumeration; it is saved as that
    /// index.
    /// </summary>
    public class EnumParameter : NodeParameter<int>, IEnumParameter
    {
        private IEnum enumeration;

        public EnumParameter(PropertyMetadata propertyMetadata, StringParameterConverter stringConverter)
            : base(propertyMetadata, 0, stringConverter)
        {
        }

        public string ValueAsString
        {
            get { return Value >= 0 && Value < ElementCount ? enumeration.Elements[Value] : ""; }
        }

        public int ElementCount
        {
            get { return enumeration == null ? 0 : enumeration.Elements.Count; }
        }

        public void SetEnum(IEnum enumeration)
        {
            this.enumeration = enumeration;
        }

        public void SetEnum<T>()
        {
            SetEnum(new StaticEnum<T>());
        }
    }
}
