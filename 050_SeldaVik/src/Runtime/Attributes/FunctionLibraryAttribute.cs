/*
 * Names a class, at most once, as a function library; a null name throws ArgumentNullException,
 * other strings are stored unchecked.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class FunctionLibraryAttribute:Attribute
    {
        public readonly string Name;

        public FunctionLibraryAttribute(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            this.Name = name;
        }
    }
}
