/*
 * Pairs a Guid with a name-producing delegate; after construction they remain Guid.Empty and null.
 */
using System;

namespace SeldaVik.Runtime.Timeliner
{
    public class HierarchyItem
    {
        public Guid UniqueId;
        public Func<string> NameGetter;

        public HierarchyItem()
        {
        }
    }
}
