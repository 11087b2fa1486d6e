/*
 * Wraps a FaceModifierHostWithParents around the Decimate.fx host shader and exposes it as a graph
 * node. The host is configured so the shader does not write vertices. DataSink properties forward
 * incoming functions to the host. This() reuses the X component of the fixed displacement strength
 * to carry a single reference value and returns the host's Apply as the delegate.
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
public class DecimateModifier: IDisposable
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

    public DecimateModifier(
        Direct3D11GraphicsDevice graphicsDevice,
        IShaderPartsAssembler partsAssembler,
        IUniqueIdProvider uniqueIdProvider)
    {
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

        modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Decimate.fx", false);
        // Of the face modifiers here, this is the only one that marks vertex data read-only on its
        // host.
        modifierInstance.Host.ReadOnlyVertex = true;
    }

    [Metadata("flt.library.graphics.direct3d11.gpugeometry.decimate", "Decimate", "Direct3D11",
    SubCategory = "Modifiers.Triangles",
    Author = "daldetro",
    Help = ""), Operator(false)]
    public GeometryModifierDelegate This(
        [Title] string title,
        [Default(true)]bool enabled,
        float referenceValue,
        GeometryModifierContext.ModifierSettings generationSettings,
        Spread<GeometryModifierDelegate> parentModifiers)
    {
        modifierInstance.Title = title;
        modifierInstance.Enabled = enabled;
        // Only X is replaced; Y and Z keep the values that came in with generationSettings. With
        // referenceValue 0.3 and incoming (1,1,1), the host gets (0.3,1,1).
        generationSettings.FixedDisplacementStrength.X = referenceValue;
        modifierInstance.Settings = generationSettings;
        // The settings are assigned before the parents here, unlike the sibling modifiers, but
        // everything is set before the delegate is returned, so the order does not change the
        // result.
        modifierInstance.parentModifiers = parentModifiers;
        return modifierInstance.Apply;
    }

    public void Dispose()
    {
        Core.Utilities.SafeDispose(ref modifierInstance);
    }
}
