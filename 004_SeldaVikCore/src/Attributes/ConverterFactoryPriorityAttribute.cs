/*
 * Marks a class once with a TypeConverterFactoryPriority value, which is stored in a public
 * read-only field.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ConverterFactoryPriorityAttribute : Attribute
    {
        public readonly TypeConverterFactoryPriority Priority;

        public ConverterFactoryPriorityAttribute(TypeConverterFactoryPriority priority)
        {
            this.Priority = priority;
        }

        /// <summary>
        /// Builds a new instance on every read, carrying the Default priority, so two reads compare
        /// equal by Priority but are never the same reference.
        /// </summary>
        public static ConverterFactoryPriorityAttribute Default =>
            new ConverterFactoryPriorityAttribute(TypeConverterFactoryPriority.Default);
    }
}
