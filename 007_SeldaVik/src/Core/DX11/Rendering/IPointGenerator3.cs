/*
 * Produces a list of 3D points and raises RebuildRequested; the generic form adds a class-typed
 * Properties object.
 */
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Rendering
{
    public interface IPointGenerator3
    {
        List<Vector3> Generate();

        event EventHandler RebuildRequested;
    }

    public interface IPointGenerator3<T> : IPointGenerator3
        where T : class
    {
        T Properties { get; }
    }
}
