using System;

namespace SeldaVik.Runtime.Scripting
{
    /// <summary>
    /// Names the code generator that turns a script node's function source into its full shader.
    /// </summary>
    public class GeneratorAttribute : Attribute
    {
        public readonly string Name;

        public GeneratorAttribute(string name)
        {
            this.Name = name;
        }
    }
}
