/*
 * Runs the LatLongToSpherical.fx compute pass, which rewrites vertex positions and normals using
 * one float radius, and then runs the parent modifiers. The constant buffer made in the
 * constructor belongs to this object and is released by Dispose.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class LatLongToSphere : IDisposable
    {
		Direct3D11GraphicsDevice graphicsDevice;
		TransformVertexShaders shaders;
		DynamicConstantBufferWithData<float> cbuffer;

		public bool Enabled = false;

		public float radius;
		public Spread<GeometryModifierDelegate> parentModifiers;

		public LatLongToSphere(Direct3D11GraphicsDevice graphicsDevice, TransformVertexShaders shaders)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			// Constant buffer holding one float. It starts at 0 until Apply writes the radius.
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<float>(0, ResourceBindingStageFlags.Compute);
		}

        public void Apply(GeometryModifierContext modifierContext)
        {
			if (!Enabled)
				return;

			var engineData = modifierContext.geometryData;
			var graphicsContext = modifierContext.GraphicsContext;

            // The radius is copied on every Apply, so a change to the field takes effect on the
            // next call.
            cbuffer.SetData(ref radius);
			cbuffer.AttachToDefaultSlot(graphicsContext);
			graphicsContext.SetComputeState(shaders.CS_LatLong());
			// Reads no extra vertex attributes and writes position and normal.
			modifierContext.DispatchPerVertex(GeometryVertexAttributes.None, GeometryVertexAttributes.Position | GeometryVertexAttributes.Normal, null);

			parentModifiers.ApplyAll(modifierContext);
		}

        public void Dispose()
        {
			SafeDispose(ref cbuffer);
        }
    }
}
