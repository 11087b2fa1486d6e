/*
 * Adapts a comparison delegate to IComparer for sorts and ordered collections; the constructor
 * rejects a null delegate and Compare simply forwards both arguments to it.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Collections
{
    public sealed class DelegateComparer<TItem> : IComparer<TItem>
    {
        private readonly Func<TItem, TItem, int> compareFunc;

        public DelegateComparer(Func<TItem, TItem, int> compareFunc)
        {
            if (compareFunc == null) throw new ArgumentNullException("compareFunc");
            this.compareFunc = compareFunc;
        }

        public int Compare(TItem x, TItem y)
        {
            return compareFunc(x, y);
        }
    }
}
