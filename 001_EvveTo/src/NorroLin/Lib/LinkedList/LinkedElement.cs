/*
 * A value type holding an entry's Id and its Next link.
 */
namespace NorroLin.Lib.LinkedList
{
    public struct LinkedElement
    {
        public uint Id;
        public uint Next;
    }
}
