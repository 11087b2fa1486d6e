/*
 * Sends each call to a per-face or a per-vertex path, chosen by PerFace. Both paths return at once
 * when Enabled is false. Holds a float constant buffer that is made in the constructor and
 * released by Dispose.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class ObjectIdToWeight : IDisposable
    {
		Direct3D11GraphicsDevice graphicsDevice;
		ObjectIdWeightShaders shaders;
		DynamicConstantBuffer cbuffer;

		public bool Enabled = false;

		public float amount;
		public int WeightSlot;

		public StructuredBufferReadView objectWeightBuffer;

		/// <summary>
		/// True sends Apply to ApplyFace; false sends it to ApplyVertex.
		/// </summary>
		public bool PerFace;
		public Spread<GeometryModifierDelegate> parentModifiers;

		public ObjectIdToWeight(Direct3D11GraphicsDevice graphicsDevice, ObjectIdWeightShaders shaders)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			// Dynamic constant buffer sized for one float.
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
		}

        public void Dispose()
        {
			SafeDispose(ref cbuffer);
        }

		public void ApplyVertex(GeometryModifierContext modifierContext)
        {
			if (!Enabled)
				return;

			var engineData = modifierContext.geometryData;
        }

		public void ApplyFace(GeometryModifierContext modifierContext)
        {
			if (!Enabled)
				return;
		}

		/// <summary>
		/// Enabled is not checked here, because each branch checks it itself.
		/// </summary>
		public void Apply(GeometryModifierContext modifierContext)
        {
			if(PerFace)
				ApplyFace(modifierContext);
			else
				ApplyVertex(modifierContext);
        }
	}
}
