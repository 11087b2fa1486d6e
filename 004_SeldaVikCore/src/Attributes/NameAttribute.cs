/*
 * Attribute holding a name for any target, once per target; a null or empty name throws
 * ArgumentException in the constructor, so Name is never empty.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class NameAttribute : Attribute
    {
        private readonly string name;

        public string Name
        {
            get { return this.name; }
        }

        public NameAttribute(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Musts not be null or empty", nameof(name));
            this.name = name;
        }
    }
}
