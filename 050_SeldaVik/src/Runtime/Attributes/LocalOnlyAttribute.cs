/*
 * Marker with no data, allowed once on a class.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class LocalOnlyAttribute : Attribute
    {
        public LocalOnlyAttribute()
        {
        }
    }
}
