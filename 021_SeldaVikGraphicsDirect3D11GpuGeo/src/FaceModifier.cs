/*
 * Binds a caller-supplied compute shader to the geometry store's face buffers, runs one per-face
 * dispatch and then lets the store swap buffers. ReadOnlyVertex picks between two slot layouts. In
 * one, positions and normals are bound as read views and the index and generation outputs go to
 * write slots 1 and 2. In the other, positions and normals are bound as write views beside the
 * index and generation outputs. All views are detached before the store's post-dispatch update, so
 * the buffers that change roles are no longer bound to the compute stage.
 */
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry;

public class FaceModifier
{
    /// <summary>
    /// Read slots 10 and 11 hold positions and normals only in ReadOnlyVertex mode. The teardown
    /// detaches them as a run of two starting at 10.
    /// </summary>
    private const int PositionReadSlot = 10;
    private const int NormalReadSlot = 11;

    /// <summary>
    ///     use alternative vertex buffer during modification
    /// </summary>
    public bool ReadOnlyVertex;

    private readonly Direct3D11GraphicsDevice graphicsDevice;

    public FaceModifier(Direct3D11GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
    }

    public void Apply(GeometryModifierContext modifierContext, ComputeShaderResource computeShader)
    {
        var dataStore = modifierContext.geometryData;

        modifierContext.GraphicsContext.SetComputeState(computeShader);
        // Read slots 0 to 2 are the same in both modes: the count buffer, the current index buffer
        // and the current generation buffer.
        modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(dataStore.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
        modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(dataStore.ReadIndexBufferView, 1, ResourceBindingStageFlags.Compute);
        modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(dataStore.ReadGenerationBufferView, 2, ResourceBindingStageFlags.Compute);


        // The shader must match the chosen layout. Read-only mode uses write slots 1 and 2 for
        // index and generation. Writable mode uses write slots 2 and 3 for position and normal,
        // and 4 and 5 for index and generation.
        if (ReadOnlyVertex)
        {
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(
                dataStore.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView, PositionReadSlot, ResourceBindingStageFlags.Compute);
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(
                dataStore.GetVertexBuffer(GeometryVertexAttribute.Normal).ReadView, NormalReadSlot, ResourceBindingStageFlags.Compute);

            modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(dataStore.WriteIndexBufferView,
                1);
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(
                dataStore.WriteGenerationBufferView, 2);
        }
        else
        {
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(
                dataStore.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView, 2);
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(
                dataStore.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView, 3);

            modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(dataStore.WriteIndexBufferView,
                4);
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(
                dataStore.WriteGenerationBufferView, 5);
        }

        modifierContext.DispatchPerFace(true, ReadOnlyVertex);

        // All six write slots, 0 to 5, are cleared whichever layout was bound, so neither mode
        // leaves a write view behind.
        modifierContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
        modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);
        modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(2);
        modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(3);
        modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(4);
        modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(5);
        if (ReadOnlyVertex)
            modifierContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(PositionReadSlot, 2, ResourceBindingStageFlags.Compute);


        // This comes after every detach because it rebuilds the indirect arguments and swaps the
        // read and write face buffers. The next modifier then reads what this dispatch wrote.
        modifierContext.geometryData.UpdatePostDispatch(modifierContext.GraphicsContext);
    }
}
