using System;

namespace SeldaVik.Runtime.Attributes
{
    /// <summary>
    /// Marks a struct with Metadata whose node joins its fields, one input each, into one value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public class JoinAttribute : Attribute
    {
    }
}
