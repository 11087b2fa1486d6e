/*
 * Attribute holding a filter string in a public read-only field; null and empty strings are
 * accepted without checks.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class FileFilterAttribute : Attribute
    {
        public readonly string filter;

        public FileFilterAttribute(string filter)
        {
            this.filter = filter;
        }
    }
}
