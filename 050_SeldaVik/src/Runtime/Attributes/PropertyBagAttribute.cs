/*
 * Declares a marker attribute with no data, allowed on properties and fields.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PropertyBagAttribute : Attribute
    {
        public PropertyBagAttribute()
        {
        }
    }
}
