namespace SeldaVik.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// An enumeration of names given at run time (state keys, technique names, functions), in the
    /// order given; without names it is empty.
    /// </summary>
    public class DynamicEnum : IEnum
    {
        private readonly string name;
        private readonly string[] elements;

        public DynamicEnum(string name, params string[] elements)
        {
            this.name = name;
            this.elements = elements;
        }

        public string Name
        {
            get { return name; }
        }

        public IReadOnlyList<string> Elements
        {
            get { return elements; }
        }
    }
}
