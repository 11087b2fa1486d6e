/*
 * Exposes a face-level CrossSplit operation as a graph node by wrapping a
 * FaceModifierHostWithParents built around the CrossSplit.fx host shader. The DataSink properties
 * pass incoming functions (predicate, displacement, operator, point selector, direction) straight
 * to the host. This() copies title, enabled flag, parents and generation settings onto the host
 * and returns the host's own Apply, so this class adds no logic at apply time.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.IO;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles;

[ServiceImporter]
public class CrossSplitModifier: IDisposable
{
    FaceModifierHostWithParents modifierInstance;

    [DataSink]
    public TrianglePredicateFunction PredicateFunction { set => modifierInstance.Predicate = value.GetPredicate(); }

    [DataSink]
    public DisplaceFunction DisplaceFunction { set => modifierInstance.DisplaceFunction = value; }
    
    [DataSink]
    public OperatorFunction OperatorFunction { set => modifierInstance.OperatorFunction = value; }

    [DataSink]
    public PointSelectorFunction PointSelectorFunction { set => modifierInstance.PointSelector = value; }

    [DataSink]
    public DirectionFunction DirectionFunction { set => modifierInstance.Direction = value; }

    public CrossSplitModifier(
        Direct3D11GraphicsDevice graphicsDevice,
        IShaderPartsAssembler partsAssembler,
        IUniqueIdProvider uniqueIdProvider)
    {
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

        modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/CrossSplit.fx", false);
    }

    [Metadata("flt.library.graphics.direct3d11.gpugeometry.crosssplit", "CrossSplit", "Direct3D11",
    SubCategory = "Modifiers.Triangles",
    Author = "daldetro",
    Help = ""), Operator(false)]
    public GeometryModifierDelegate This(
        [Title] string title,
        [Default(true)]bool enabled,
        [Default(1.0f)]Vector3 strength,
        GeometryModifierContext.ModifierSettings generationSettings,
        Spread<GeometryModifierDelegate> parentModifiers)
    {
        modifierInstance.Title = title;
        modifierInstance.Enabled = enabled;
        modifierInstance.parentModifiers = parentModifiers;
        // The strength input replaces whatever FixedDisplacementStrength arrived inside
        // generationSettings; for example, a default of 1.0 gives (1,1,1).
        generationSettings.FixedDisplacementStrength = strength;
        modifierInstance.Settings = generationSettings;
        // The host's Apply is returned directly, so enabled handling and running the parents are
        // left entirely to the host.
        return modifierInstance.Apply;
    }
    

    public void Dispose()
    {
        // Disposing the host is the only cleanup this node does.
        Core.Utilities.SafeDispose(ref modifierInstance);
    }

}
