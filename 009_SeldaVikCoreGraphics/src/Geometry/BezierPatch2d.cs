using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A flat Bézier patch: a ControlResolutionX by ControlResolutionY grid of 2D control points,
/// sampled on a ResolutionX by ResolutionY grid. Without Absolute the control points are offsets
/// from the sample grid. The four TextureCoordinates are the corner UVs interpolated across the
/// patch.
/// </summary>
public class BezierPatch2d : PrimitiveDescriptorBase
{
    int resolutionX;
    int resolutionY;
    int controlResolutionX;
    int controlResolutionY;
    Vector2[] controlPoints;
    bool absolute;
    Vector2[] textureCoordinates;

    [Name("Resolution X")]
    public int ResolutionX { get => resolutionX; set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } } }
    [Name("Resolution Y")]
    public int ResolutionY { get => resolutionY; set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } } }
    [Name("Control Resolution X")]
    public int ControlResolutionX { get => controlResolutionX; set { if (controlResolutionX != value) { controlResolutionX = value; RaisePropertyChanged(); } } }
    [Name("Control Resolution Y")]
    public int ControlResolutionY { get => controlResolutionY; set { if (controlResolutionY != value) { controlResolutionY = value; RaisePropertyChanged(); } } }
    [Name("Control Points")]
    public Vector2[] ControlPoints { get => controlPoints; set { if (controlPoints != value) { controlPoints = value; RaisePropertyChanged(); } } }
    public bool Absolute { get => absolute; set { if (absolute != value) { absolute = value; RaisePropertyChanged(); } } }
    [Name("Texture Coordinates")]
    public Vector2[] TextureCoordinates { get => textureCoordinates; set { if (textureCoordinates != value) { textureCoordinates = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// A 2 by 2 control grid of zero offsets sampled 16 by 16, with the corner UVs of the unit
    /// square.
    /// </summary>
    public BezierPatch2d()
    {
        resolutionX = 16;
        resolutionY = 16;
        controlResolutionX = 2;
        controlResolutionY = 2;
        controlPoints = new Vector2[4];
        textureCoordinates = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
    }

    [Ignore]
    public override string PrimitiveType => "BezierPatch2d";
}
