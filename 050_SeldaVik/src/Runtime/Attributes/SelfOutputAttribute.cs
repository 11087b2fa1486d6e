/*
 * Marks methods with an output name. The parameterless constructor chains to the name "Output",
 * and a name passed in explicitly is stored unchanged.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SelfOutputAttribute : Attribute
    {
        public readonly string name;
        public SelfOutputAttribute(string name)
        {
            this.name = name;
        }

        public SelfOutputAttribute() : this("Output")
        {

        }
    }
}
