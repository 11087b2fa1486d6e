/*
 * Declares a marker attribute with no data, usable on classes, methods and properties.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class UserInputAttribute : Attribute
    {
        public UserInputAttribute()
        {
        }
    }
}
