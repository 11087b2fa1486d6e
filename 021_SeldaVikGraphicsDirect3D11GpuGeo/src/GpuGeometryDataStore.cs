/*
 * Owns the GPU buffers of a generated mesh. Face data is double-buffered and vertex data is
 * single. A small count buffer holds indirect draw and dispatch arguments, and a 16-byte
 * accumulator holds counters. Initialization fills the buffers from a quad or triangle source and
 * writes 0 at the object accumulator offset. Each pass dispatches through a Dispatcher that reads
 * its arguments from the count buffer. UpdatePostDispatch then runs a one-group shader that turns
 * the accumulator into fresh arguments and swaps the face buffers. Two Geometry objects share the
 * vertex views, differ only in their index view and are swapped together with the face data.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry;

/// <summary>
///     Stores triangle geometry data in GPU buffers.
/// </summary>
public class GpuGeometryDataStore : IDisposable
{
    /// <summary>
    /// A 16-byte buffer with counters at byte 4 (IndexAccumulatorLocation) and byte 8
    /// (ObjectAccumulatorLocation). UpdateDispatchCalls reads it to produce the arguments in
    /// readCountBuffer.
    /// </summary>
    public ReadWriteRawBuffer accumulatorBuffer;

    /// <summary>
    ///     Description of geometry data.
    /// </summary>
    private GpuGeometryDescription description;

    public readonly Dispatcher indexDispatcher;

    private Geometry geometryRead;
    private Geometry geometryWrite;

    private GpuCounterGeometryInitializer gpuInitializer;
    public readonly Dispatcher lastPassVertexDispatcher;
    /// <summary>
    /// This buffer is readable by shaders and as indirect arguments, and writable as an unordered
    /// view. Its layout is set by the constants at the bottom. Indexed-draw arguments sit at 16,
    /// and five uints end at 36. Dispatch arguments sit at 36, 48 and 80, and three uints each end
    /// at 48, 60 and 92, all inside the 128 bytes.
    /// </summary>
    public ReadWriteRawBuffer readCountBuffer;

    private readonly Shaders.BaseShaders baseShaders;

    /// <summary>
    ///     Storage of geometry data(Index/Weight/Patch).
    ///     Consists of multiple strucrured buffer and supports double buffering.
    /// </summary>
    private GeometryReadWriteData faceData;

    private readonly GpuGeometryPrimitiveKind primitiveKind;

    private GeometryBindingTable resourceTable;

    /// <summary>
    ///     Storage of vertex data(and vertex weight).
    ///     Consists of multiple structured buffers, but doesn't support double buffering currently due to memory issue.
    /// </summary>
    private GeometryVertexData vertexData;
    public readonly Dispatcher vertexDispatcher;

    public GpuGeometryDataStore(Direct3D11GraphicsDevice graphicsDevice,
        GpuGeometryDescription description, Shaders.BaseShaders baseShaders, GpuGeometryPrimitiveKind primitiveKind)
    {
        this.primitiveKind = primitiveKind;
        this.description = description;
        this.baseShaders = baseShaders;
        resourceTable = new GeometryBindingTable(graphicsDevice);
        gpuInitializer = new GpuCounterGeometryInitializer(graphicsDevice);

        // The byte size reuses ThreadGroupSize, giving 128 bytes.
        readCountBuffer =
            new ReadWriteRawBuffer(graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(ThreadGroupSize,
                new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument,
                    RawBufferWriteMode.UnorderedView), null));
        accumulatorBuffer =
            new ReadWriteRawBuffer(
                graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(16,
                    new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument,
                        RawBufferWriteMode.UnorderedView), null));

        vertexData = new GeometryVertexData(graphicsDevice, description);
        faceData = new GeometryReadWriteData(graphicsDevice, description, primitiveKind);

        // Position3 is the default. Texcoords select UV2, or UV2 with TBN when the tangent frame
        // is enabled. EnableObjectId overrides both, so texcoord plus object id yields
        // Position3_Normal3_ObjectId.
        var preset = VertexLayoutPreset.Position3;
        if (description.EnableTexCoord)
            if (description.EnableTangentFrame)
                preset = VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array;
            else
                preset = VertexLayoutPreset.Position3_Normal3_UV2;

        if (description.EnableObjectId)
            preset = VertexLayoutPreset.Position3_Normal3_ObjectId;

        var layout = GeometryLayout.AsPreset(preset);
        var layoutIndex = graphicsDevice.GeometryBindingCache.GetBindingId(layout);

        IndexBufferReadView readView;
        IndexBufferReadView writeView;

        // Vertex views take their vertex count from readCountBuffer, so draws use counts produced
        // on the GPU.
        var vertexViews = vertexData.GetVertexViews(readCountBuffer);
        // For quads, read and write are the same view over TriangleFaceBuffer, which Triangulate
        // fills, and its index count comes from byte 16 of readCountBuffer. Swapping the
        // geometries then changes nothing for drawing. Other kinds use the two halves of faceData.
        if (primitiveKind == GpuGeometryPrimitiveKind.Quad)
        {
            readView = new IndexBufferReadView
            {
                Buffer = faceData.TriangleFaceBuffer.Buffer,
                FirstIndexLocation = 0,
                IndicesView =
                    new IndexCounterView
                    {
                        DispatchBuffer = readCountBuffer.Buffer,
                        IsInGpuBuffer = true,
                        IndexCountLocation = IndexArgumentsLocation
                    },

                LargeIndexFormat = true,
                ShaderReadView = faceData.TriangleFaceBuffer.ReadView
            };
            writeView = readView;
        }
        else
        {
            readView = faceData.ReadData.GetIndexView(readCountBuffer);
            writeView = faceData.WriteData.GetIndexView(readCountBuffer);
        }

        // Both geometries share the layout and the vertex views. Only the index view differs,
        // which is what SwapBuffer exchanges.
        geometryRead =
            new Geometry(SharpDX.Direct3D.PrimitiveTopology.TriangleList, layout, layoutIndex, readView, null,
                vertexViews);
        geometryWrite =
            new Geometry(SharpDX.Direct3D.PrimitiveTopology.TriangleList, layout, layoutIndex, writeView, null,
                vertexViews);

        // Three dispatchers read indirect arguments from the same buffer, at offsets 36, 80 and
        // 48.
        vertexDispatcher = new Dispatcher(readCountBuffer.Buffer, DispatchVertexLocation);
        lastPassVertexDispatcher = new Dispatcher(readCountBuffer.Buffer, DispatchLastPassVertexLocation);
        indexDispatcher = new Dispatcher(readCountBuffer.Buffer, DispatchIndexLocation);
    }

    /// <summary>
    ///     Geometry description(vertex attribute layout description)
    /// </summary>
    public GpuGeometryDescription Description => description;

    /// <summary>
    /// Always the read-side geometry, which is swapped in step with faceData.
    /// </summary>
    public Geometry Geometry => geometryRead;

    /// <summary>
    /// These properties resolve through faceData on every access, so after SwapBuffer they return
    /// the other half. A view taken before a swap refers to the opposite buffer afterwards.
    /// </summary>
    public RawBufferReadView ReadIndexBufferView => faceData.ReadData.IndexBuffer.ReadView;
    public RawBufferReadView ReadGenerationBufferView => faceData.ReadData.GenerationBuffer.ReadView;

    public RawBufferWriteView WriteIndexBufferView => faceData.WriteData.IndexBuffer.WriteView;
    public RawBufferWriteView WriteGenerationBufferView => faceData.WriteData.GenerationBuffer.WriteView;

    public ReadWriteRawBuffer ReadIndexBuffer => faceData.ReadData.IndexBuffer;

    public int IndexWeightChannelCount => faceData.IndexWeightChannelCount;

    public RawBufferReadView GetIndexWeightReadView(int channel)
    {
        return faceData.GetWeightChannel(channel).ReadView;
    }

    public RawBufferWriteView GetIndexWeightWriteView(int channel)
    {
        return faceData.GetWeightChannel(channel).WriteView;
    }

    public ReadWriteRawBuffer GetVertexBuffer(GeometryVertexAttribute attribute)
    {
        return vertexData.GetVertexBuffer(attribute);
    }

    public ReadWriteRawBuffer GetVertexWeightBuffer(int slot)
    {
        return vertexData.GetVertexWeightBuffer(slot);
    }

    /// <summary>
    /// This and the following Attach methods forward to resourceTable, passing this store or
    /// vertexData as the source of the views.
    /// </summary>
    public void AttachConstantBuffer(DynamicConstantBuffer buffer)
    {
        resourceTable.AttachConstantBuffer(buffer);
    }

    /// <summary>
    ///     Reset binding table
    /// </summary>
    public void ResetBindingTable()
    {
        resourceTable.Reset();
    }

    /// <summary>
    ///     Attach common data slots
    /// </summary>
    public void AttachCommonData()
    {
        resourceTable.AttachCommonData(this);
    }

    /// <summary>
    ///     Attach vertex data slots
    /// </summary>
    /// <param name="readAttributes"></param>
    /// <param name="writeAttributes"></param>
    /// <param name="weightChannelIndex"></param>
    public void AttachVertexData(GeometryVertexAttributes readAttributes, GeometryVertexAttributes writeAttributes,
        int? weightChannelIndex)
    {
        resourceTable.AttachVertexData(vertexData, readAttributes, writeAttributes, weightChannelIndex);
    }

    /// <summary>
    ///     Attach read-only vertex data slots
    /// </summary>
    /// <param name="weightChannelIndex"></param>
    public void AttachVertexReadOnly(int? weightChannelIndex)
    {
        resourceTable.AttachVertexReadOnly(vertexData, weightChannelIndex);
    }

    /// <summary>
    ///     Attach vertex data slots(read-write)
    /// </summary>
    public void AttachVertexReadWrite()
    {
        resourceTable.AttachVertexReadWrite(vertexData);
    }


    /// <summary>
    ///     Attach index data slots
    /// </summary>
    /// <param name="weightChannelIndex"></param>
    public void AttachIndexData(int? weightChannelIndex)
    {
        resourceTable.AttachIndexData(this, weightChannelIndex);
    }

    /// <summary>
    ///     Attach binding table
    /// </summary>
    /// <param name="graphicsContext"></param>
    public void AttachTable(Direct3D11GraphicsContext graphicsContext)
    {
        resourceTable.AttachTable(graphicsContext);
    }

    public void DetachTable(Direct3D11GraphicsContext graphicsContext)
    {
        resourceTable.DetachTable(graphicsContext);
    }


    /// <summary>
    ///     Initialize geometry from quad source.
    ///     Often used in beginning of the pipeline.
    /// </summary>
    /// <param name="graphicsContext"></param>
    /// <param name="geometry"></param>
    public void InitializeQuad(Direct3D11GraphicsContext graphicsContext,
        QuadGeometry geometry)
    {
        // After the quad data is written, 0 is written at the object accumulator offset.
        CpuCounterGeometryInitializer.InitializeQuad(graphicsContext, this, geometry);

        graphicsContext.CopyToBuffer(0, accumulatorBuffer.Buffer, ObjectAccumulatorLocation);
    }

    /// <summary>
    ///     Initialize geometry from triangles geometry source
    ///     Often used in beginning of the pipeline.
    /// </summary>
    /// <param name="graphicsContext"></param>
    /// <param name="initialGeometry"></param>
    public void Initialize(Direct3D11GraphicsContext graphicsContext,
        Geometry initialGeometry)
    {
        // Without an index view, the store is left untouched.
        if (!initialGeometry.IndexBufferView.HasValue) return;


        // initialize read index
        // mix gpu-cpu with count buffer is currently unsupported.
        var isInGpuBuffer = initialGeometry.VertexBuffers[0].VertexCountView.IsInGpuBuffer;
        var isIndexInGpu = initialGeometry.IndexBufferView.Value.IndicesView.IsInGpuBuffer;

        if (isIndexInGpu != isInGpuBuffer)
            return;

        // GPU-resident counts go through gpuInitializer. CPU counts go through the static CPU
        // initializer.
        if (isIndexInGpu)
            gpuInitializer.Initialize(graphicsContext, this, initialGeometry);
        else
            CpuCounterGeometryInitializer.Initialize(graphicsContext, this, initialGeometry);

        graphicsContext.CopyToBuffer(0, accumulatorBuffer.Buffer, ObjectAccumulatorLocation);
    }

    /// <summary>
    ///     Pre-process indirect drawcall dispatching argument from high-level counters.
    /// </summary>
    /// <param name="graphicsContext"></param>
    /// <param name="indexOnly"></param>
    private void UpdateDispatchCalls(Direct3D11GraphicsContext graphicsContext, bool indexOnly)
    {
        if (indexOnly)
            graphicsContext.SetComputeState(baseShaders.GenerateDispatchCalls());
        else
            graphicsContext.SetComputeState(baseShaders.GenerateDispatchCalls());

        // A single thread group reads the accumulator at read slot 0 and writes readCountBuffer at
        // write slot 0. Both views are released immediately so later passes can bind the count
        // buffer for reading.
        graphicsContext.ResourceBindings.AttachBufferReadView(accumulatorBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
        graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(readCountBuffer.WriteView, 0);
        graphicsContext.DispatchX(1);
        graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
        graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
    }

    public void DispatchPerVertex(Direct3D11GraphicsContext graphicsContext)
    {
        vertexDispatcher.Dispatch(graphicsContext);
    }

    public void DispatchPerVertexLastPass(Direct3D11GraphicsContext graphicsContext)
    {
        lastPassVertexDispatcher.Dispatch(graphicsContext);
    }

    public void DispatchPerFace(Direct3D11GraphicsContext graphicsContext, bool clearCounter)
    {
        // clear index count
        if (clearCounter)
            graphicsContext.CopyToBuffer(0, accumulatorBuffer.Buffer, IndexAccumulatorLocation);

        indexDispatcher.Dispatch(graphicsContext);
    }

    public void UpdatePostDispatch(Direct3D11GraphicsContext graphicsContext, bool applyVertex = true)
    {
        // applyVertex is passed inverted as indexOnly, and the swap always follows the argument
        // update.
        UpdateDispatchCalls(graphicsContext, !applyVertex);

        // swap buffer
        SwapBuffer();
    }

    public void ClearGenerationBuffer(Direct3D11GraphicsContext graphicsContext)
    {
        // Zeroes the read-side generation buffer through its write view.
        graphicsContext.ClearWriteView(faceData.ReadData.GenerationBuffer.WriteView, 0);
    }

    public void Triangulate(Direct3D11GraphicsContext graphicsContext)
    {
        // The first pass reads the count and quad index buffers and writes triangles into
        // TriangleFaceBuffer, sized by the same per-face dispatch arguments.
        graphicsContext.SetComputeState(baseShaders.TriangulateQuad());
        graphicsContext.ResourceBindings.AttachBufferReadView(readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
        graphicsContext.ResourceBindings.AttachBufferReadView(faceData.ReadData.IndexBuffer.ReadView, 1, ResourceBindingStageFlags.Compute);
        graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(faceData.TriangleFaceBuffer.WriteView, 0);
        indexDispatcher.Dispatch(graphicsContext);

        graphicsContext.SetComputeState(baseShaders.UpdateIndexCount());
        // The read views are detached before readCountBuffer is bound for writing, since the same
        // buffer was just bound at read slot 0. A single group then rewrites the index count for
        // the triangle list.
        graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);
        graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(readCountBuffer.WriteView, 0);
        graphicsContext.DispatchX(1);
        graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
    }

    public void SwapBuffer()
    {
        faceData.SwapBuffers();

        // The geometries are swapped together with faceData so Geometry keeps pointing at the
        // current read index view.
        SharpDX.Utilities.Swap(ref geometryRead, ref geometryWrite);
    }

    public void Dispose()
    {
        Utilities.SafeDispose(ref readCountBuffer);
        Utilities.SafeDispose(ref accumulatorBuffer);

        Utilities.SafeDispose(ref vertexData);
        Utilities.SafeDispose(ref faceData);
        Utilities.SafeDispose(ref gpuInitializer);
    }

    public const int VertexLocation = 0;
    /// <summary>
    /// Byte offsets into readCountBuffer. Indexed-draw arguments take five uints from 16, so 16 +
    /// 20 = 36, where the vertex dispatch arguments begin.
    /// </summary>
    public const int IndexArgumentsLocation = 16;
    public const int DispatchVertexLocation = 36;
    public const int DispatchIndexLocation = 48;
    public const int FaceCountLocation = 60;

    public const int DispatchLastPassVertexLocation = 80;

    /// <summary>
    /// Byte offsets into the 16-byte accumulatorBuffer.
    /// </summary>
    public const int IndexAccumulatorLocation = 4;
    public const int ObjectAccumulatorLocation = 8;

    public const int ThreadGroupSize = 128;
}
