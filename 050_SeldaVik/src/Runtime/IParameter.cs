using System;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// For the system to have a built-in understanding of a parameter's behaviour and naming, it must define a contract.
    /// This interface is an implementation of such contract.
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// The category string will be used for GUI description.
        /// </summary>
        string Category { get; set; }

        /// <summary>
        /// A human readable name of the given parameter.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Raised when the value changes, whatever typed interface set it.
        /// </summary>
        event EventHandler ValueChanged;
    }

    /// <summary>
    /// Typed form of IParameter that adds a readable and writable Value.
    /// </summary>
    public interface IParameter<T> : IParameter
    {
        /// <summary>
        /// The value of this parameter.
        /// </summary>
        T Value { get; set; }
    }
}
