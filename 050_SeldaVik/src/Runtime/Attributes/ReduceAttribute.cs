/*
 * Marks a single method with a required system name and a MainParameterOrder that says whether its
 * main parameter is the first or the last one. The name is validated when the attribute is
 * constructed.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ReduceAttribute  : Attribute
    {
        public readonly string SystemName;
        public readonly MainParameterOrder MainParameter;

        public ReduceAttribute(string systemName, MainParameterOrder order = MainParameterOrder.Head)
        {
            if (systemName == null)
                throw new ArgumentNullException("systemName");

            // IsNullOrWhiteSpace would also catch null, so the null check above is what makes null
            // throw ArgumentNullException instead of ArgumentException.
            if (string.IsNullOrWhiteSpace(systemName))
                throw new ArgumentException("Cannot be empty or only whitespaces", "systemName");


            this.SystemName = systemName;
            this.MainParameter = order;
        }
    }
}
