/*
 * Exposes vertex displacement as a graph node by wrapping a VertexDisplaceHost that runs the
 * compute entry point CS of DisplaceVertex.fx. Displacement and operator functions arrive through
 * DataSink setters and go straight to the host. This() keeps the enabled flag and parent modifiers
 * on the node itself and returns Apply. Apply runs the host and then all parents, or does nothing
 * when the node is disabled.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;

namespace SeldaVik.Library.Graphics.Direct3D11;

[ServiceImporter]
public class VertexDisplaceHostNode: IDisposable
{
    Direct3D11GraphicsDevice graphicsDevice;
    IShaderPartsAssembler partsAssembler;
    SeldaVik.Graphics.Direct3D11.GpuGeometry.VertexDisplaceHost vertexHost;
    bool enabled;
    /// <summary>
    /// Kept here rather than on the host because this node, not the host, runs the parents.
    /// </summary>
    Spread<GeometryModifierDelegate> parentModifiers;

    [DataSink]
    public DisplaceFunction DisplaceFunction
    {
        set
        {
            vertexHost.DisplaceFunction = value;
        }
    }


    [DataSink]
    public OperatorFunction OperatorFunction
    {
        set
        {
            vertexHost.OperatorFunction = value;
        }
    }


    public VertexDisplaceHostNode(
        Direct3D11GraphicsDevice graphicsDevice,
        IShaderPartsAssembler partsAssembler,
        IUniqueIdProvider uniqueIdProvider,
        FileSystemProvider fsp)
    {
        if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
        this.graphicsDevice = graphicsDevice;
        this.partsAssembler = partsAssembler;
        // The shader descriptor names the effect file, marks it as a compute shader and selects
        // the entry point "CS".
        vertexHost = new SeldaVik.Graphics.Direct3D11.GpuGeometry.VertexDisplaceHost(this.graphicsDevice, partsAssembler, uniqueIdProvider, new SeldaVik.Core.Graphics.ShaderDescriptor("/hosts/modifiers/vertex/DisplaceVertex.fx", SeldaVik.Core.Graphics.ShaderByteCodeType.ComputeShader, "CS"));
    }

    [Metadata("flt.library.graphics.direct3d11.gpugeometry.displacevertex", "VertexDisplace", "Direct3D11",
        SubCategory = "Modifiers",
        Author = "daldetro",
        Help = ""), Operator(false)]
    public  GeometryModifierDelegate This(
        [Title] string title,
        [Default(true)]bool enabled,
        Spread<GeometryModifierDelegate> parentModifiers)
    {
        vertexHost.Title = title;
        // The enabled flag is kept on this node and is checked only in Apply; the host is never
        // told about it.
        this.enabled = enabled;
        this.parentModifiers = parentModifiers;
        return Apply;
    }

    void Apply(GeometryModifierContext modifierContext)
    {
        // A disabled node skips both its own displacement and every parent modifier.
        if(!enabled) return;
        
        vertexHost.Apply(modifierContext);

        // Parents run after this node's displacement on the same context, so each of them sees the
        // vertices as already displaced.
        parentModifiers.ApplyAll(modifierContext);
    }

    public void Dispose()
    {
        // Only the host is disposed; the other fields refer to objects passed in from outside.
        Utilities.SafeDispose(ref vertexHost);
    }
}
