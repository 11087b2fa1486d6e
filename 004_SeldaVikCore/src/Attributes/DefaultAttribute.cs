/*
 * Attaches one default value of any type, including null, to any target; the value is stored as
 * given and exposed read-only.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class DefaultAttribute : Attribute
    {
        private readonly object defaultValue;

        public object DefaultValue
        {
            get { return this.defaultValue; }
        }

        public DefaultAttribute(object defaultValue)
        {
            this.defaultValue = defaultValue;
        }
    }
}
