using SeldaVik.Core;

namespace SeldaVik.API
{
    /// <summary>
    /// A parameter choosing one element of an enumeration: Value is the index of the chosen
    /// element, ValueAsString its name.
    /// </summary>
    public interface IEnumParameter : INodeParameter<int>
    {
        /// <summary>
        /// The chosen element's name, or "" when Value is outside the enumeration.
        /// </summary>
        string ValueAsString { get; }

        int ElementCount { get; }

        void SetEnum(IEnum enumeration);

        /// <summary>
        /// Sets the names of the enum type T as the enumeration.
        /// </summary>
        void SetEnum<T>();
    }
}
