/*
 * Collects disposables so they can be disposed together, with an extension that adds an object to
 * a group and returns it, so construction can be chained.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Lifetime
{
    public sealed class DisposableGroup : IDisposable
    {
        private List<IDisposable> elements = new List<IDisposable>();

        public void Add(IDisposable element)
        {
            // Null elements are dropped here, so Dispose only sees non-null entries.
            if (element != null)
            {
                elements.Add(element);
            }
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(elements);
        }
    }

    public static class DisposableGroupExtensions
    {
        public static TDisposable AddToDisposableGroup<TDisposable>(this TDisposable disposable, DisposableGroup group)
            where TDisposable : IDisposable
        {
            group.Add(disposable);
            return disposable;
        }
    }
}
