// Stand-in for FeralTic's ResourcePoolEntry<T> (the FeralTic DX11 layer, see README.md): a
// resource lent by a device's ResourcePool until it is unlocked.
namespace FeralTic.DX11
{
    public class ResourcePoolEntry<T> : ResourcePool.IEntry where T : class
    {
        internal ResourcePoolEntry(string key, T element)
        {
            Key = key;
            Element = element;
            IsLocked = true;
        }

        internal string Key { get; private set; }

        public T Element { get; private set; }

        object ResourcePool.IEntry.Element { get { return Element; } }

        internal bool IsLocked { get; set; }

        /// <summary>Where the resource is asked for, the entry gives the resource it lends.</summary>
        public static implicit operator T(ResourcePoolEntry<T> entry)
        {
            return entry.Element;
        }

        /// <summary>Keeps the resource lent (again), so the pool won't lend it to another.</summary>
        public void Lock()
        {
            IsLocked = true;
        }

        /// <summary>Hands the resource back to the pool, for the next lock of the same kind.</summary>
        public void UnLock()
        {
            IsLocked = false;
        }
    }
}
