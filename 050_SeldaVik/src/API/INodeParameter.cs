using System;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime;

namespace SeldaVik.API
{
    public interface INodeParameter : IParameter
    {
        PropertyMetadata Metadata { get; }

        /// <summary>
        /// ParameterType and RawValue give untyped access when the generic type is unknown.
        /// </summary>
        Type ParameterType { get; }
        string Persist { get; }

        /// <summary>
        /// Accepts string text, so a value can be set without knowing its type.
        /// </summary>
        void SetValueAsString(string value);
        object RawValue { get; }

        bool HideInInspector { get; set; }
        bool MarkedAsConnected { get; }

        /// <summary>
        /// Specifies whether data-connections are disabled to the parameter
        /// Generally used for strings, etc.
        /// </summary>
        bool NonExposable { get; set; }

    }
}
