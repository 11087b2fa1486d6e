/*
 * Applies a matrix to vertex positions and normals on the GPU. It writes the matrix into a
 * constant buffer at slot 0, binds the TransformVertex.fx shader, dispatches per vertex and then
 * runs the parent modifiers. Nothing runs when Enabled is false.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class TransformVertices : IDisposable
    {
		Direct3D11GraphicsDevice graphicsDevice;
		TransformVertexShaders shaders;
		DynamicConstantBuffer cbuffer;

		public bool Enabled = false;

		public Matrix matrix;
		public Spread<GeometryModifierDelegate> parentModifiers;

		public void Dispose()
        {
			SafeDispose(ref cbuffer);
        }

		public TransformVertices(Direct3D11GraphicsDevice graphicsDevice, TransformVertexShaders shaders)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
		}

        public void Apply(GeometryModifierContext modifierContext)
        {
			if (!Enabled)
				return;

			var engineData = modifierContext.geometryData;
			var graphicsContext = modifierContext.GraphicsContext;

			// The matrix is written again on every Apply, so a change to the field shows up on the
			// next call.
			graphicsContext.WriteConstantBuffer(cbuffer, ref matrix);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.SetComputeState(shaders.CS());
			// Reads no extra vertex attributes and writes position and normal.
			modifierContext.DispatchPerVertex(GeometryVertexAttributes.None, GeometryVertexAttributes.Position | GeometryVertexAttributes.Normal, null);

			parentModifiers.ApplyAll(modifierContext);
		}
	}
}
