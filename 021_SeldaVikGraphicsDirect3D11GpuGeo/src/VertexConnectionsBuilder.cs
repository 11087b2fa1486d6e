/*
 * Fills two write buffers owned by the caller with vertex connection data. It does this in one
 * per-face dispatch of the BuildVertexConnections.fx shader, which reads the geometry's count
 * buffer and index buffer. All four views are unbound afterwards.
 */
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
	public static class VertexConnectionsBuilder
	{
		public static void GenerateVertexConnections(Direct3D11GraphicsContext graphicsContext,
			GpuGeometryDataStore geometryData, BuildVertexConnectionShaders shaders,
			StructuredBufferWriteView connectionCountBufferView, StructuredBufferWriteView connectBufferView)
		{
			// The count buffer is set to zero first, so results from an earlier call don't carry
			// over.
			graphicsContext.ClearWriteView(connectionCountBufferView, 0);
			graphicsContext.SetComputeState(shaders.CS());
			// Read slots: 0 holds the geometry counts and 1 holds the index buffer. Write slots 0
			// and 1 take the counts and the connections.
			graphicsContext.ResourceBindings.AttachBufferReadView(geometryData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(geometryData.ReadIndexBufferView, 1, ResourceBindingStageFlags.Compute);

			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(connectionCountBufferView, 0, 0);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(connectBufferView, 1, 0);
			geometryData.DispatchPerFace(graphicsContext, false);

			// Unbinds the two read views from slot 0 up and both write slots, so later passes
			// start with these slots empty.
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(1);
		}
	}
}
