/*
 * Marks a method once with an AlwaysRun flag, which stays false unless the constructor is given
 * true.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class SlicewiseAttribute : Attribute
    {
        public readonly bool AlwaysRun;
        public SlicewiseAttribute(bool alwaysRun = false)
        {
            AlwaysRun = alwaysRun;
        }
    }
}
