/*
 * Marks a single method with a required system name that is validated when the attribute is
 * constructed.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class SelfDelegateAttribute : Attribute
    {
        public readonly string SystemName;

        public SelfDelegateAttribute(string systemName)
        {
            if (systemName == null)
                throw new ArgumentNullException("systemName");

            // Null was already rejected above with ArgumentNullException; this check only catches
            // empty or whitespace-only names.
            if (String.IsNullOrWhiteSpace(systemName))
                throw new ArgumentException("Cannot be empty or only whitespaces", "systemName");


            this.SystemName = systemName;
        }
    }
}
