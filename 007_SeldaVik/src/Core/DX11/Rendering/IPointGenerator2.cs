using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Rendering
{
    /// <summary>
    /// Interface definition for PointGenerator systems
    /// Will Generate a list of points (2d Vector).
    /// </summary>
    public interface IPointGenerator2
    {
        /// <summary>
        /// Returns the generated 2D points.
        /// </summary>
        List<Vector2> Generate();

        event EventHandler RebuildRequested;
    }

    /// <summary>
    /// Generic PointGenerator2d Interface
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IPointGenerator2<T> : IPointGenerator2
        where T : class
    {
        /// <summary>
        /// Generator-specific settings.
        /// </summary>
        T Properties { get; }
    }
}
