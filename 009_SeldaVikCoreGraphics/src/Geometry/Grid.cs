using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A flat grid of ResolutionX by ResolutionY vertices covering Size, centred on the origin in the
/// plane given by PlaneAxis.
/// </summary>
public class Grid : PrimitiveDescriptorBase, IEquatable<Grid>
{
    /// <summary>
    /// How the cells of the grid are laid out as panels.
    /// </summary>
    public enum PanelType
    {
        OneToOne,
        Separated,
        Open
    }

    Vector2 size;
    int resolutionX;
    int resolutionY;
    PlaneAxis planeAxis;
    PanelType panel;

    public Vector2 Size { get => size; set { if (size != value) { size = value; RaisePropertyChanged(); } } }
    [Name("Resolution X")]
    public int ResolutionX { get => resolutionX; set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } } }
    [Name("Resolution Y")]
    public int ResolutionY { get => resolutionY; set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } } }
    [Name("Plane Axis")]
    public PlaneAxis PlaneAxis { get => planeAxis; set { if (planeAxis != value) { planeAxis = value; RaisePropertyChanged(); } } }
    public PanelType Panel { get => panel; set { if (panel != value) { panel = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// A unit grid of 16 by 16 vertices in the XY plane.
    /// </summary>
    public Grid()
    {
        size = new Vector2(1);
        resolutionX = 16;
        resolutionY = 16;
        planeAxis = PlaneAxis.XY;
        panel = PanelType.OneToOne;
    }

    [Ignore]
    public override string PrimitiveType => "Grid";

    public bool Equals(Grid o)
    {
        if (o == null)
            return false;

        return size == o.size && resolutionX == o.resolutionX && resolutionY == o.resolutionY && planeAxis == o.planeAxis && panel == o.panel;
    }
}
