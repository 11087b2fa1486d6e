/*
 * Tags a property, field or parameter with one StringType value, such as File or Multiline, kept
 * in a readonly field.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class StringTypeAttribute : Attribute
    {
        public readonly StringType StringType;
        public StringTypeAttribute(StringType type)
        {
            this.StringType = type;
        }
    }

}
