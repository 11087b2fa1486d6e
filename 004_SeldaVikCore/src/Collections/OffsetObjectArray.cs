/*
 * A view over a list of boxed values that starts at startIndex: index 0 reads objects[startIndex]
 * and Length counts what follows.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{
    public sealed class OffsetObjectArray
    {
        int startIndex;
        List<object> objects;

        public OffsetObjectArray(List<object> objects, int startIndex)
        {
            this.objects = objects;
            this.startIndex = startIndex;
        }

        public int Length => objects.Count - startIndex;

        public object this[int index]
        {
            get
            {
                return objects[index + startIndex];
            }
        }

        public T As<T>(int index)
        {
            return (T)this[index];
        }

        /// <summary>
        /// Needs a boxed int in the slot; any value above zero is true.
        /// </summary>
        public bool ParseBool(int index)
        {
            return this.As<int>(index) > 0;
        }
    }
}
