/*
 * Names three spline data layouts: two fixed grids and an offset table.
 */
namespace SeldaVik.Core.Graphics.Geometry.Splines
{
    public enum SplineDataLayout
    {
        FixedGridControlPointPacked,
        FixedGridSplinePacked,
        OffsetTable,
    }
}
