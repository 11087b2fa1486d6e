/*
 * Marker attribute with no data, placeable once on any target.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class IgnoreAttribute : Attribute
    {
        public IgnoreAttribute()
        {
        }
    }
}
