/*
 * Moves vertices on the GPU with the MoveVertex.fx shader. The offsets come from a structured
 * buffer the caller supplies, and that buffer's element count goes to the shader in a uint
 * constant buffer. After the dispatch, the offset view is unbound and then the parent modifiers
 * run.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class OffsetVertices : IDisposable
    {
		Direct3D11GraphicsDevice graphicsDevice;
		OffsetVertexShaders shaders;
		DynamicConstantBuffer cbuffer;

		public bool Enabled = false;

		public StructuredBufferReadView OffsetBuffer;
		public Spread<GeometryModifierDelegate> parentModifiers;

		public OffsetVertices(Direct3D11GraphicsDevice graphicsDevice, OffsetVertexShaders shaders)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<uint>();
		}

        public void Dispose()
        {
			SafeDispose(ref cbuffer);
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
			if (!Enabled)
				return;

			var engineData = modifierContext.geometryData;
			var graphicsContext = modifierContext.GraphicsContext;
			// OffsetBuffer must be set whenever Enabled is true, because its count is read here.
			// For example, a buffer of 100 elements writes 100 to the constant buffer.
			var bufferSize = (uint)OffsetBuffer.ElementCount;

			graphicsContext.WriteConstantBuffer(cbuffer, ref bufferSize);
			// The offsets are bound at SlotOffsetBuffer and the count at constant slot 0, both
			// before the shader is set and dispatched.
			graphicsContext.ResourceBindings.AttachBufferReadView(OffsetBuffer,
				(int)ComputeBindSlot.SlotOffsetBuffer, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.SetComputeState(shaders.CS());

			modifierContext.DispatchPerVertex(false, null);
			// Unbinds the single offset view from its slot so later compute passes don't inherit
			// it.
			graphicsContext.ResourceBindings.DetachResourceReadViews((int)ComputeBindSlot.SlotOffsetBuffer, 1, ResourceBindingStageFlags.Compute);

			parentModifiers.ApplyAll(modifierContext);
		}
	}
}
