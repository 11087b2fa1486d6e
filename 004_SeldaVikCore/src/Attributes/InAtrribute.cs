/*
 * Marker attribute with no state, allowed once per method parameter.
 */
using System;

namespace SeldaVik.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class InAtrribute : Attribute
    {
        public InAtrribute()
        {
        }
    }
}
