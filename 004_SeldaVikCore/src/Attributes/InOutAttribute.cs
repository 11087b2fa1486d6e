/*
 * Data-free marker attribute, allowed once per parameter, carrying no values.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class InOutAttribute : Attribute
    {
        public InOutAttribute()
        {
        }
    }
}
