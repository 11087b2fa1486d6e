/*
 * Wraps a FaceModifierHostWithParents around the Pyramid.fx host shader and adds a push-base-face
 * flag. The flag lives in a constant buffer that keeps its own data. This() stores strength and
 * settings on the host, sets the flag data to 1 or 0, and registers AttachExtraSettings as the
 * host's additional task. When the host runs that task, the buffer is bound to its default slot
 * before the shader runs.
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
public class PyramidModifier: IDisposable
{
    FaceModifierHostWithParents modifierInstance;
    /// <summary>
    /// Holds the flag value on the CPU side through SetData and binds it when attached, so This()
    /// only updates data and never touches a graphics context.
    /// </summary>
    DynamicConstantBufferWithData<int> pushBaseFace;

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

    public PyramidModifier(
        Direct3D11GraphicsDevice graphicsDevice,
        IShaderPartsAssembler partsAssembler,
        IUniqueIdProvider uniqueIdProvider)
    {
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

        modifierInstance = new FaceModifierHostWithParents(graphicsDevice, partsAssembler, uniqueIdProvider, "/hosts/modifiers/face/Pyramid.fx", false);
        // Starts at 0 and stays there until the first This() call, and it is visible to compute
        // shaders only.
        pushBaseFace = graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<int>(0, ResourceBindingStageFlags.Compute);
    }

    [Metadata("flt.library.graphics.direct3d11.gpugeometry.pyramid", "Pyramid", "Direct3D11",
    SubCategory = "Modifiers.Triangles",
    Author = "daldetro",
    Help = ""), Operator(false)]
    public GeometryModifierDelegate This(
        [Title] string title,
        [Default(true)]bool enabled,
        [Default(1.0f)]Vector3 strength,
        bool pushBaseFace,
        GeometryModifierContext.ModifierSettings generationSettings,
        Spread<GeometryModifierDelegate> parentModifiers)
    {
        modifierInstance.Title = title;
        modifierInstance.Enabled = enabled;
        modifierInstance.parentModifiers = parentModifiers;
        generationSettings.FixedDisplacementStrength = strength;
        modifierInstance.Settings = generationSettings;
        // The hook is reassigned on every This() call; assigning the same method again has no
        // further effect.
        modifierInstance.additionalTask = AttachExtraSettings;
        // The constructor parameter pushBaseFace shadows the field, so this. is needed to reach
        // the buffer; true stores 1 and false stores 0.
        this.pushBaseFace.SetData(pushBaseFace ? 1 : 0);
        return modifierInstance.Apply;
    }

    void AttachExtraSettings(GeometryModifierContext context)
    {
        // Binds whatever value was last passed to SetData.
        pushBaseFace.AttachToDefaultSlot(context.GraphicsContext);
    }

    public void Dispose()
    {
        Core.Utilities.SafeDispose(ref modifierInstance);
        Core.Utilities.SafeDispose(ref pushBaseFace);
    }

}
