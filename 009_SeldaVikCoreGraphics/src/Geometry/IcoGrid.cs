/*
 * Holds the settings of a shifted-row flat grid for IcoGridBuilder: overall size, vertices per row
 * and per column, and the plane it lies in. Each setter raises a property change only when the new
 * value differs, and Equals compares all four fields, returning false for null.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A flat grid like Grid whose every other row is shifted by half a cell, so that the cells are
/// triangles instead of squares.
/// </summary>
public class IcoGrid : PrimitiveDescriptorBase, IEquatable<IcoGrid>
{
    Vector2 size;
    int resolutionX;
    int resolutionY;
    PlaneAxis planeAxis;

    public Vector2 Size { get => size; set { if (size != value) { size = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// IcoGridBuilder spaces vertices by Size.X / (ResolutionX - 1), so the default 16 on a width
    /// of 1 gives steps of 1/15; each resolution needs at least 2.
    /// </summary>
    [Name("Resolution X")]
    public int ResolutionX { get => resolutionX; set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } } }

    [Name("Resolution Y")]
    public int ResolutionY { get => resolutionY; set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } } }

    [Name("Plane Axis")]
    public PlaneAxis PlaneAxis { get => planeAxis; set { if (planeAxis != value) { planeAxis = value; RaisePropertyChanged(); } } }

    public IcoGrid()
    {
        size = new Vector2(1);
        resolutionX = 16;
        resolutionY = 16;
        planeAxis = PlaneAxis.XY;
    }

    [Ignore]
    public override string PrimitiveType => "IcoGrid";

    public bool Equals(IcoGrid o)
    {
        if (o == null)
            return false;

        return size == o.size && resolutionX == o.resolutionX && resolutionY == o.resolutionY && planeAxis == o.planeAxis;
    }
}
