/*
 * Seeds a GpuGeometryDataStore from a source geometry and writes the indirect-argument block that
 * later draws and dispatches read. The static CPU path reads vertex and index counts on the CPU.
 * It writes draw arguments, a primitive count and dispatch group counts into readCountBuffer at
 * fixed byte offsets, copies attribute and index bytes region by region, and seeds the accumulator
 * with the vertex count. The GPU path keeps the counts on the GPU: it copies them into a constant
 * buffer, runs one compute shader that fills readCountBuffer, then runs copy shaders indirectly
 * from the dispatch arguments at offsets 36 and 48 of that buffer. CopyShaders holds the three
 * compute entry points that path uses.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry;

/// <summary>
/// Both methods write the same readCountBuffer layout: bytes 0–15 hold DrawInstancedArgs (four
/// ints), 16–35 DrawIndexedInstancedArgs (five ints), 36–47 and 48–59 the vertex and index dispatch
/// Int3 values, and 60–63 a single primitive count.
/// </summary>
public static class CpuCounterGeometryInitializer
{
    /// <summary>
    /// Variant for QuadGeometry that matches Initialize step for step, except that the primitive
    /// count divides the index count by four and the index buffer comes from the
    /// IndexBufferReadView property.
    /// </summary>
    public static void InitializeQuad(Direct3D11GraphicsContext graphicsContext,
        GpuGeometryDataStore dataStore, QuadGeometry initialGeometry)
    {
        // Counts come from the first vertex buffer only, and every attribute copy below is sized
        // from this one number.
        int vertexCount = initialGeometry.VertexBuffers[0].VertexCountView.VertexCount;
        int indexBufferViewIndexCount = initialGeometry.IndexBufferView.Value.IndicesView.IndexCount;
        // Integer division by four, so 24 indices give 6 and any remainder is dropped; the result
        // goes to byte 60 and also sizes the index dispatch.
        int indexBufferViewTriangleCount = indexBufferViewIndexCount / 4;

        //Vertex Draw Call
        DrawInstancedArgs drawCall = new DrawInstancedArgs
        {
            VertexCount = vertexCount,
            InstanceCount = 1,
            StartInstanceLocation = 0,
            StartVertexLocation = 0
        };
        // Offset 0 holds a non-indexed draw of every vertex as a single instance.
        graphicsContext.CopyToBuffer(drawCall, dataStore.readCountBuffer.Buffer,
            0);

        //Index Draw Call
        DrawIndexedInstancedArgs indexedDrawCall = new DrawIndexedInstancedArgs
        {
            BaseVertexLocation = 0,
            IndicesCount = indexBufferViewIndexCount,
            InstanceCount = 1,
            StartIndexLocation = 0,
            StartInstanceLocation = 0
        };
        // Offset 16 follows the 16-byte DrawInstancedArgs, and the five-int indexed arguments end
        // at byte 36, where the dispatch arguments start.
        graphicsContext.CopyToBuffer(indexedDrawCall, dataStore.readCountBuffer.Buffer,
            16);

        //Index Dispatch Call
        graphicsContext.CopyToBuffer(indexBufferViewTriangleCount, dataStore.readCountBuffer.Buffer,
            60);

        //Vertex Buffer
        initialGeometry.TryGetReadView("POSITION", out RawBufferReadView position);
        initialGeometry.TryGetReadView("NORMAL", out RawBufferReadView normal);
        var indexBuffer = initialGeometry.IndexBufferReadView;

        // Byte counts are the vertex count times the element size: 12 bytes per position and per
        // normal, so 100 vertices copy 1200 bytes each, starting at offset 0 in both source and
        // destination.
        graphicsContext.CopyBufferRegion(position.ParentBuffer, 0,
            dataStore.GetVertexBuffer(GeometryVertexAttribute.Position).Buffer, 0, vertexCount * 12);
        graphicsContext.CopyBufferRegion(normal.ParentBuffer, 0,
            dataStore.GetVertexBuffer(GeometryVertexAttribute.Normal).Buffer, 0, vertexCount * 12);

        //Texture Coordinate
        if (dataStore.Description.EnableTexCoord &&
            initialGeometry.TryGetReadView("TEXCOORD", out RawBufferReadView texCoords))
        {
            // Texture coordinates take 8 bytes per vertex and are copied only when the store was
            // described with them and the source has a TEXCOORD view; otherwise the store's
            // texcoord buffer keeps whatever it held.
            graphicsContext.CopyBufferRegion(texCoords.ParentBuffer, 0,
                dataStore.GetVertexBuffer(GeometryVertexAttribute.Texcoord).Buffer, 0, vertexCount * 8);
        }

        //Object ID
        if (dataStore.Description.EnableObjectId &&
            initialGeometry.TryGetReadView("OBJECTID", out RawBufferReadView objectID))
        {
            // Object IDs take 4 bytes per vertex and are copied under the same two conditions as
            // texture coordinates.
            graphicsContext.CopyBufferRegion(objectID.ParentBuffer, 0,
                dataStore.GetVertexBuffer(GeometryVertexAttribute.ObjectID).Buffer, 0, vertexCount * 4);
        }

        //Index Buffer
        graphicsContext.CopyBufferRegion(indexBuffer.ParentBuffer, 0,
            dataStore.ReadIndexBuffer.Buffer, 0,
            indexBufferViewIndexCount * 4);

        //Accumulator
        dataStore.ClearGenerationBuffer(graphicsContext);

        // Thread-group counts on X come from each element count and a group size of 128, while Y
        // and Z stay 1. The vertex groups go to offset 36 and the index groups to offset 48, where
        // the DispatchIndirect calls in GpuCounterGeometryInitializer read them.
        Int3 vertexDispatch = new Int3(MathUtils.iDivUp(vertexCount,128),1,1);
        Int3 indexDispatch = new Int3(MathUtils.iDivUp(indexBufferViewTriangleCount,128),1,1);
        
        graphicsContext.CopyToBuffer(vertexDispatch, dataStore.readCountBuffer.Buffer,
            36);
        
        graphicsContext.CopyToBuffer(indexDispatch, dataStore.readCountBuffer.Buffer,
            48);
        
        
        // The accumulator's first int starts at the vertex count.
        graphicsContext.CopyToBuffer(vertexCount,dataStore.accumulatorBuffer.Buffer,0);
    }
    /// <summary>
    /// General triangle path with three indices per primitive, so 36 indices put 12 at byte 60. The
    /// index view comes from TryGetIndexBufferReadView; every other step matches InitializeQuad.
    /// </summary>
    public static void Initialize(Direct3D11GraphicsContext graphicsContext,
       GpuGeometryDataStore dataStore, Geometry initialGeometry)
    {
        int vertexCount = initialGeometry.VertexBuffers[0].VertexCountView.VertexCount;
        int indexBufferViewIndexCount = initialGeometry.IndexBufferView.Value.IndicesView.IndexCount;
        int indexBufferViewTriangleCount = indexBufferViewIndexCount / 3;
        //Vertex Draw Call
        DrawInstancedArgs drawCall = new DrawInstancedArgs
        {
            VertexCount = vertexCount,
            InstanceCount = 1,
            StartInstanceLocation = 0,
            StartVertexLocation = 0
        };
        graphicsContext.CopyToBuffer(drawCall, dataStore.readCountBuffer.Buffer,
            0);

        //Index Draw Call
        DrawIndexedInstancedArgs indexedDrawCall = new DrawIndexedInstancedArgs
        {
            BaseVertexLocation = 0,
            IndicesCount = indexBufferViewIndexCount,
            InstanceCount = 1,
            StartIndexLocation = 0,
            StartInstanceLocation = 0
        };
        graphicsContext.CopyToBuffer(indexedDrawCall, dataStore.readCountBuffer.Buffer,
            16);

        //Index Dispatch Call
        graphicsContext.CopyToBuffer(indexBufferViewTriangleCount, dataStore.readCountBuffer.Buffer,
            60);

        //Vertex Buffer
        initialGeometry.TryGetReadView("POSITION", out RawBufferReadView position);
        initialGeometry.TryGetReadView("NORMAL", out RawBufferReadView normal);
        initialGeometry.TryGetIndexBufferReadView(out RawBufferReadView indexBuffer);

        graphicsContext.CopyBufferRegion(position.ParentBuffer, 0,
            dataStore.GetVertexBuffer(GeometryVertexAttribute.Position).Buffer, 0, vertexCount * 12);
        graphicsContext.CopyBufferRegion(normal.ParentBuffer, 0,
            dataStore.GetVertexBuffer(GeometryVertexAttribute.Normal).Buffer, 0, vertexCount * 12);

        //Texture Coordinate
        if (dataStore.Description.EnableTexCoord &&
            initialGeometry.TryGetReadView("TEXCOORD", out RawBufferReadView texCoords))
        {
            graphicsContext.CopyBufferRegion(texCoords.ParentBuffer, 0,
                dataStore.GetVertexBuffer(GeometryVertexAttribute.Texcoord).Buffer, 0, vertexCount * 8);
        }

        //Object ID
        if (dataStore.Description.EnableObjectId &&
            initialGeometry.TryGetReadView("OBJECTID", out RawBufferReadView objectID))
        {
            graphicsContext.CopyBufferRegion(objectID.ParentBuffer, 0,
                dataStore.GetVertexBuffer(GeometryVertexAttribute.ObjectID).Buffer, 0, vertexCount * 4);
        }

        //Index Buffer
        graphicsContext.CopyBufferRegion(indexBuffer.ParentBuffer, 0,
            dataStore.ReadIndexBuffer.Buffer, 0,
            indexBufferViewIndexCount * 4);

        //Accumulator
        dataStore.ClearGenerationBuffer(graphicsContext);

        Int3 vertexDispatch = new Int3(MathUtils.iDivUp(vertexCount,128),1,1);
        Int3 indexDispatch = new Int3(MathUtils.iDivUp(indexBufferViewTriangleCount,128),1,1);
        
        graphicsContext.CopyToBuffer(vertexDispatch, dataStore.readCountBuffer.Buffer,
            36);
        
        graphicsContext.CopyToBuffer(indexDispatch, dataStore.readCountBuffer.Buffer,
            48);
        
        
        graphicsContext.CopyToBuffer(vertexCount,dataStore.accumulatorBuffer.Buffer,0);
    }
}

/// <summary>
/// Copies geometry into a data store entirely on the GPU, with no CPU read of the counts. The
/// constant buffer and both binding tables are built once and reused by every Initialize call, and
/// Dispose releases them along with the shader collection.
/// </summary>
public class GpuCounterGeometryInitializer : IDisposable
{
    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private CopyShaders copyShaders;
    DefaultConstantBuffer constantBuffer;
    ResourceBindingTable resourceTableRead;
    ResourceBindingTable resourceTableGeometryWrite;

    /// <summary>
    /// Only sets the constant buffer's size and layout to two ints. Initialize fills byte 0 with
    /// the vertex count and byte 4 with the index count through buffer copies, not by writing this
    /// struct.
    /// </summary>
    struct locationBuffer
    {
        public int VertexCountLocation;
        public int IndexCountLocation;
    }

    public GpuCounterGeometryInitializer(Direct3D11GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
        copyShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CopyShaders>(default(SchaderCollectionStorage));

        constantBuffer = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer<locationBuffer>();
        ResourceBindingTableBuilder readTableSetup = new ResourceBindingTableBuilder();
        // Three compute-stage shader resource slots, filled on each call with the position, normal
        // and index views.
        readTableSetup.AddShaderResourcesEntry(0, 3, ResourceBindingStageFlags.Compute);
        resourceTableRead = readTableSetup.Build();

        ResourceBindingTableBuilder writeTableSetup = new ResourceBindingTableBuilder();
        // Three compute write slots for the store's position, normal and index buffers, matching
        // the read slots one to one.
        writeTableSetup.AddComputeWriteEntry(0, 3);
        resourceTableGeometryWrite = writeTableSetup.Build();
    }

    /// <summary>
    /// Returns without binding or dispatching anything if the source lacks a position, normal or
    /// index view, so the store keeps its previous content.
    /// </summary>
    public void Initialize(Direct3D11GraphicsContext graphicsContext,
        GpuGeometryDataStore dataStore, Geometry initialGeometry)
    {
        if (!initialGeometry.TryGetReadView("POSITION", out RawBufferReadView posView))
        {
            return;
        }

        if (!initialGeometry.TryGetReadView("NORMAL", out RawBufferReadView nrmView))
        {
            return;
        }

        if (!initialGeometry.TryGetIndexBufferReadView(out RawBufferReadView indexView))
        {
            return;
        }

        resourceTableRead.SetShaderResource(0, 0, posView.View.NativePointer);
        resourceTableRead.SetShaderResource(0, 1, nrmView.View.NativePointer);
        resourceTableRead.SetShaderResource(0, 2, indexView.View.NativePointer);

        resourceTableGeometryWrite.SetWriteView(0, 0,
            dataStore.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView.View.NativePointer, 0);
        resourceTableGeometryWrite.SetWriteView(0, 1,
            dataStore.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView.View.NativePointer, 0);
        resourceTableGeometryWrite.SetWriteView(0, 2, dataStore.ReadIndexBuffer.WriteView.View.NativePointer, 0);

        var vertexView = initialGeometry.VertexBuffers[0].VertexCountView;
        var indexViewD = initialGeometry.IndexBufferView.Value.IndicesView;

        // Each count is copied as 4 bytes from wherever the source's dispatch buffer holds it, so
        // geometry whose counts were produced on the GPU can be copied without reading them back.
        graphicsContext.CopyBufferRegion(vertexView.DispatchBuffer, vertexView.VertexCountLocation,
            constantBuffer, 0, 4);
        graphicsContext.CopyBufferRegion(indexViewD.DispatchBuffer, indexViewD.IndexCountLocation,
            constantBuffer, 4, 4);

        graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
        graphicsContext.ResourceBindings.AttachTable(ref resourceTableRead);
        // CS_GenerateCall runs as one group with the counts and read views bound and
        // readCountBuffer as write view 0. The indirect dispatches below take their group counts
        // from offsets 36 and 48 of that buffer, so this dispatch must come first.
        graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(dataStore.readCountBuffer.WriteView, 0);
        graphicsContext.SetComputeState(copyShaders.CS_GenerateCall);
        graphicsContext.DispatchX(1);

        // The write table is attached while the read table is still attached, so the copy shaders
        // see the source views and the destination buffers together.
        graphicsContext.ResourceBindings.AttachTable(ref resourceTableGeometryWrite);

        graphicsContext.SetComputeState(copyShaders.CS_Vertex);
        graphicsContext.DispatchIndirect(dataStore.readCountBuffer.Buffer,
            36);
        graphicsContext.SetComputeState(copyShaders.CS_Index);
        graphicsContext.DispatchIndirect(dataStore.readCountBuffer.Buffer,
            48);

        graphicsContext.ResourceBindings.DetachTable(ref resourceTableRead);
        graphicsContext.ResourceBindings.DetachTable(ref resourceTableGeometryWrite);

        dataStore.ClearGenerationBuffer(graphicsContext);
    }

    public void Dispose()
    {
        // The shader collection is handed back to the factory that created it rather than disposed
        // here.
        graphicsDevice.ShaderCollectionFactory.Release(copyShaders);
        Utilities.SafeDispose(ref constantBuffer);
        Utilities.SafeDispose(ref resourceTableRead);
        Utilities.SafeDispose(ref resourceTableGeometryWrite);
    }
}

/// <summary>
/// Holds three compute entry points from one effect file, each named by its ShaderDescriptor
/// attribute. No code in this class assigns the fields, and the properties return them as they
/// stand.
/// </summary>
public class CopyShaders : IDisposable
{

    [ShaderDescriptor("/fx/modifiers/Copy.fx",
        "CS_GenerateCountBuffer", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource cs_generatecall;

    [ShaderDescriptor("/fx/modifiers/Copy.fx",
       "CS_Copy_Vertices", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource cs_vertex;

    [ShaderDescriptor("/fx/modifiers/Copy.fx",
        "CS_Copy_Indices", ShaderByteCodeType.ComputeShader)]
    ComputeShaderResource cs_index;
    public void Dispose()
    {
        Utilities.SafeDispose(ref cs_generatecall);
        Utilities.SafeDispose(ref cs_vertex);
        Utilities.SafeDispose(ref cs_index);
    }

    public ComputeShaderResource CS_GenerateCall => cs_generatecall;

    public ComputeShaderResource CS_Vertex => cs_vertex;

    public ComputeShaderResource CS_Index => cs_index;
}
