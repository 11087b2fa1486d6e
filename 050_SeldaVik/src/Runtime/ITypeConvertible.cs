using SeldaVik.Core;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Classes implementing this interface can convert themselves to arbitrary runtime values, 
    /// assigning relevant properties at runtime inside a <see cref="IRuntimeValue"/> instance.
    /// Almost all core values implement this interface so primitives can be created within the interface.
    /// E.g.: Use a float input as a vec3, a bool for color, etc.
    /// </summary>
    public interface ITypeConvertible
    {
        /// <summary>
        /// Return a cached converter instance or creates a new one.
        /// </summary>
        /// <returns>Always returns an instance of converter</returns>
        ITypeConverter GetConverter(object instance);
    }

}
