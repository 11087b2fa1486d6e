/*
 * Declares an attribute with no data and no AttributeUsage, so any target accepts it.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    public class ViewportDisplayAttribute : Attribute
    {
        public ViewportDisplayAttribute()
        {
        }
    }
}
