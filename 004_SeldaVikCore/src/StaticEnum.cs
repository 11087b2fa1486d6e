namespace SeldaVik.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The enumeration of the names of the enum type T, in declaration order, so an element's
    /// index is its place in the enum.
    /// </summary>
    public class StaticEnum<T> : IEnum
    {
        private readonly string[] elements = Enum.GetNames(typeof(T));

        public string Name
        {
            get { return typeof(T).Name; }
        }

        public IReadOnlyList<string> Elements
        {
            get { return elements; }
        }
    }
}
