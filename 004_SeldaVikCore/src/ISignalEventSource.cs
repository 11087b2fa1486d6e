/*
 * Source exposing one Raised event of plain EventHandler type.
 */
namespace SeldaVik.Core
{
    using System;

    public interface ISignalEventSource
    {
        event EventHandler Raised;
    }
}
