/*
 * Ties a class to a Type; several may be stacked on one class, each holding one Type, and null is
 * not rejected.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
    public class HandlesTypeAttribute :Attribute
    {
        public readonly Type Type;

        public HandlesTypeAttribute(Type type)
        {
            Type = type;
        }
    }
}
