/*
 * Marks a method, at most once, with a name that is "Apply" unless given and a Default flag that
 * is true unless given.
 */
using System;
namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class FlowControlAttribute :Attribute
    {
        public readonly bool Default;
        public readonly string Name;


        public FlowControlAttribute(string name = "Apply", bool @default = true)
        {
            Name = name;
            Default = @default;
        }


    }
}
