/*
 * Generator updated from the parent and settings that emits vertices as two Vector3 values and a
 * Vector2 through one callback, emits Int3 indices through another, and raises RebuildRequested.
 */
using SeldaVik.DX11.Interfaces;
using SharpDX;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IGeometryGenerator
    {
        event EventHandler RebuildRequested;

        void Update(IRenderObject parent, SceneGraphSettings settings);

        void Generate(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendIndex);
    }
}
