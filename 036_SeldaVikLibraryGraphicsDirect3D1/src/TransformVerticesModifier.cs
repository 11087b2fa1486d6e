/*
 * Exposes a GPU vertex transform as a graph node. The node creates a TransformVertexShaders
 * collection and a TransformVertices instance that uses it. This() sets the enabled flag, parents
 * and matrix on that instance and returns the node's own Apply. Apply forwards to the instance
 * only while it is enabled.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11;

[ServiceImporter]
public class TransformVerticesModifier: IDisposable
{
    Direct3D11GraphicsDevice graphicsDevice;
    SeldaVik.Graphics.Direct3D11.GpuGeometry.TransformVertices modifierInstance;
    /// <summary>
    /// Owned through the device factory and released there in Dispose, after the instance that uses
    /// it.
    /// </summary>
    SeldaVik.Graphics.Direct3D11.GpuGeometry.TransformVertexShaders shaders;

    public TransformVerticesModifier(Direct3D11GraphicsDevice graphicsDevice)
    {
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
        this.graphicsDevice = graphicsDevice;

        shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SeldaVik.Graphics.Direct3D11.GpuGeometry.TransformVertexShaders>();
        modifierInstance = new SeldaVik.Graphics.Direct3D11.GpuGeometry.TransformVertices(graphicsDevice, shaders);
    }

    [Metadata("flt.library.graphics.direct3d11.gpugeometry.transformvertices", "TransformVertices", "Direct3D11",
    SubCategory = "Modifiers",
    Author = "daldetro",
    Help = ""), Operator(false)]
    public SeldaVik.Graphics.Direct3D11.GpuGeometry.GeometryModifierDelegate This(
        [Default(true)] bool enabled,
        Matrix matrix,
        Spread<SeldaVik.Graphics.Direct3D11.GpuGeometry.GeometryModifierDelegate> parentModifiers)
    {
        modifierInstance.Enabled = enabled;
        modifierInstance.parentModifiers = parentModifiers;
        //Need to transpose for GPU
        modifierInstance.matrix = Matrix.Transpose(matrix);
        // The node's Apply is returned instead of the instance's, so the enabled check below runs
        // first.
        return Apply;
    }

    /// <summary>
    /// When disabled, it returns immediately, so nothing inside modifierInstance.Apply runs,
    /// including any work on parentModifiers.
    /// </summary>
    public void Apply(SeldaVik.Graphics.Direct3D11.GpuGeometry.GeometryModifierContext modifierContext)
    {
        if(!modifierInstance.Enabled) return;
        modifierInstance.Apply(modifierContext);
    }

    public void Dispose()
    {
        // The instance is disposed before the shaders it was built with are released.
        modifierInstance.Dispose();
        graphicsDevice.ShaderCollectionFactory.Release(shaders);
    }
}
