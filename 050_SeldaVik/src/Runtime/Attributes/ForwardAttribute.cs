using System;


namespace SeldaVik.Runtime.Attributes
{
    /// <summary>
    /// Marks a method as forwarding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ForwardAttribute : Attribute
    {
        public ForwardAttribute()
        {

        }
    }
}
