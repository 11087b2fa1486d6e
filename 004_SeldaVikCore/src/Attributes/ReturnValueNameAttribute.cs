/*
 * Method attribute naming a return value; the name must be non-empty, and the parameterless
 * constructor passes "Output" through the same checked constructor.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ReturnValueNameAttribute : Attribute
    {
        public readonly string Name;

        public ReturnValueNameAttribute(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Musts not be null or empty", nameof(name));

            this.Name = name;
        }

        public ReturnValueNameAttribute() : this("Output")
        {
        }
    }
}
