using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

/// <summary>
/// A Bézier patch whose ControlResolutionX by ControlResolutionY control points carry depth. X and
/// Y are offsets from the ResolutionX by ResolutionY sample grid; Z is used as given.
/// </summary>
public class BezierPatch3d : PrimitiveDescriptorBase
{
    int resolutionX;
    int resolutionY;
    int controlResolutionX;
    int controlResolutionY;
    Vector3[] controlPoints;

    [Name("Resolution X")]
    public int ResolutionX { get => resolutionX; set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } } }
    [Name("Resolution Y")]
    public int ResolutionY { get => resolutionY; set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } } }
    [Name("Control Resolution X")]
    public int ControlResolutionX { get => controlResolutionX; set { if (controlResolutionX != value) { controlResolutionX = value; RaisePropertyChanged(); } } }
    [Name("Control Resolution Y")]
    public int ControlResolutionY { get => controlResolutionY; set { if (controlResolutionY != value) { controlResolutionY = value; RaisePropertyChanged(); } } }
    [Name("Control Points")]
    public Vector3[] ControlPoints { get => controlPoints; set { if (controlPoints != value) { controlPoints = value; RaisePropertyChanged(); } } }

    /// <summary>
    /// A 2 by 2 control grid of zero offsets sampled 16 by 16.
    /// </summary>
    public BezierPatch3d()
    {
        resolutionX = 16;
        resolutionY = 16;
        controlResolutionX = 2;
        controlResolutionY = 2;
        controlPoints = new Vector3[4];
    }

    [Ignore]
    public override string PrimitiveType => "BezierPatch3d";
}
