/*
 * Data-free marker attribute, allowed once per method parameter.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class InAttribute : Attribute
    {
        public InAttribute()
        {
        }
    }
}
