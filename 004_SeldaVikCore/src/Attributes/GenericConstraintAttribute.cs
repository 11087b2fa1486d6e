/*
 * Attribute for classes, methods and interfaces that stores a handler type; a null type throws
 * ArgumentNullException, so HandlerType is never null.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Method|AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class GenericConstraintAttribute : Attribute
    {
        public readonly Type HandlerType;

        public GenericConstraintAttribute(Type handlerType)
        {
            if (handlerType == null) throw new ArgumentNullException(nameof(handlerType));
            this.HandlerType = handlerType;
        }
    }
}
