/*
 * Exposes a read-only list of collected values, events around source attaching and detaching, and
 * per-source item lookup.
 */
namespace SeldaVik.Core
{
    using System;
    using System.Collections.Generic;

    public interface IDataCollector<T>
    {
        IReadOnlyList<T> Value { get; }

        event EventHandler<GenericEventArgs<object>> SourceAttached;

        event EventHandler<GenericEventArgs<object>> SourceDetaching;

        T GetItemFromSource(object source);
    }
}
