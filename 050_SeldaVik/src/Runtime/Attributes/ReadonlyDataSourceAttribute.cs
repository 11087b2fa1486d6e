/*
 * Marker with no data, allowed once on a field.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadonlyDataSourceAttribute : Attribute
    {
        public ReadonlyDataSourceAttribute()
        {
        }
    }
}
