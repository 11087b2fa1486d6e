/*
 * Declares a marker attribute with no data for a property, field or parameter, allowed once per
 * member.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class TimeAttribute : Attribute
    {
        public TimeAttribute()
        {
        }
    }
}
