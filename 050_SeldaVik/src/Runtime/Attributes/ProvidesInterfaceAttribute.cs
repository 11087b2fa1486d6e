/*
 * Declares a class attribute that names an interface type. A class may carry it several times to
 * list several interfaces.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ProvidesInterfaceAttribute : Attribute
    {
        public readonly Type InterfaceType;
        public ProvidesInterfaceAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }
    }
}
