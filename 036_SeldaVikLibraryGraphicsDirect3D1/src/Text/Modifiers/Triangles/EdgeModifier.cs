/*
 * Wraps a FaceModifierHostWithParents around the Edge.fx host shader and adds one extra setting, a
 * preserve-center flag. The flag is stored as an int and uploaded through the host's
 * additionalTask hook. This() records title, enabled flag, strength, settings and the flag, then
 * returns the host's Apply. When the host runs the hook, AttachExtraSettings writes the current
 * flag into a dedicated constant buffer and binds it to compute slot 0.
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
public class EdgeModifier: IDisposable
{
    FaceModifierHostWithParents modifierInstance;
    /// <summary>
    /// Stored as 1 or 0 because it is written to the GPU as a plain int.
    /// </summary>
    int preserveCenter;
    DynamicConstantBuffer constantBuffer;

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

    public EdgeModifier(
        Direct3D11GraphicsDevice graphicsDevice,
        IShaderPartsAssembler partsAssembler,
        IUniqueIdProvider uniqueIdProvider)
    {
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

        modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Edge.fx", false);
        constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
        // The hook is registered once here, so every later host Apply picks up whatever
        // preserveCenter holds at that moment.
        modifierInstance.additionalTask = AttachExtraSettings;
    }

    /// <summary>
    /// Writes and binds on each call rather than once, so a change made by a later This() call
    /// reaches the shader on the next run.
    /// </summary>
    void AttachExtraSettings(GeometryModifierContext context)
    {
        context.GraphicsContext.WriteConstantBuffer<int>(constantBuffer, preserveCenter);
        context.GraphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
    }

    [Metadata("flt.library.graphics.direct3d11.gpugeometry.edge", "Edge", "Direct3D11",
    SubCategory = "Modifiers.Triangles",
    Author = "daldetro",
    Help = ""), Operator(false)]
    public GeometryModifierDelegate This(
        [Title] string title,
        [Default(true)]bool enabled,
        [Default(1.0f)] Vector3 strength,
        GeometryModifierContext.ModifierSettings generationSettings,
        bool preserveCenter,
        Spread<GeometryModifierDelegate> parentModifiers)
    {
        modifierInstance.Title = title;
        modifierInstance.Enabled = enabled;
        modifierInstance.parentModifiers = parentModifiers;
        generationSettings.FixedDisplacementStrength = strength;
        modifierInstance.Settings = generationSettings;
        // true becomes 1 and false becomes 0; the value waits until the hook uploads it.
        this.preserveCenter = preserveCenter ? 1 : 0;
        return modifierInstance.Apply;
    }

    public void Dispose()
    {
        // The extra buffer is released before the host.
        Core.Utilities.SafeDispose(ref constantBuffer);
        Core.Utilities.SafeDispose(ref modifierInstance);
    }

}
