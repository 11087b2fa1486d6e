/*
 * A named enumeration described by its list of element strings.
 */
namespace SeldaVik.Core
{
    using System.Collections.Generic;

    public interface IEnum
    {
        string Name { get; }
        IReadOnlyList<string> Elements { get; }
    }
}
