/*
 * Plain value type bundling a mesh Guid, spline and control-point counts, a seed, four boolean
 * flags and one float value.
 */
using System;

namespace SeldaVik.Core.Graphics.Geometry.Builders.Splines
{
    public struct MeshSplineBuiderDescription
    {
        public Guid MeshId;
        public int SplineCount;
        public int ControlPointCount;
        public int Seed;

        public bool PreventIdenticalInitial;
        public bool TryGoUpIfPossible;
        public bool TryNoGoBack;

        public bool UseMaxY;
        public float MaxYInitial;
    }
}
