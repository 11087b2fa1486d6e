/*
 * A named object that raises Renamed events, extending INamed.
 */
namespace SeldaVik.Core
{
    using System;

    public interface IRenameable : INamed
    {
        event EventHandler Renamed;
    }
}
