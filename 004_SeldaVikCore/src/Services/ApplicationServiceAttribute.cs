/*
 * Marks a class as an application service under the given name, stored as-is with no validation.
 */
using System;

namespace SeldaVik.Core.Services
{
    public class ApplicationServiceAttribute : Attribute
    {
        public readonly string Name;

        public ApplicationServiceAttribute(string name)
        {
            Name = name;
        }
    }
}
