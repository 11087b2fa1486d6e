/*
 * Spline data on the GPU: position, previous position and radius buffers, counts of splines,
 * control points and vertices per spline, flags for radius and previous use, and a null geometry.
 */
using System;
using FeralTic.DX11.Resources;

namespace SeldaVik.Rendering.Splines
{
    public interface ISplineGenerator
    {
        DX11StructuredBuffer PositionBuffer { get; }

        DX11StructuredBuffer PreviousPositionBuffer { get; }

        DX11StructuredBuffer RadiusBuffer { get; }

        int ControlPointPerSpline { get; }
        int SplineCount { get; }
        int VertexCountPerSpline { get; }
        Boolean UseRadius { get; }
        Boolean UsePrevious { get; }
        DX11NullGeometry Geometry { get; }
    }
}
