/*
 * Writes texture coordinates by planar projection. It packs minBounds and maxBounds into a
 * constant buffer, picks the shader variant for Axis, and dispatches per vertex, reading positions
 * and writing texture coordinates. Parent modifiers run afterwards. The constant buffer belongs to
 * this object and is released by Dispose.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class ProjectUVPlanar : IDisposable
    {
		Direct3D11GraphicsDevice graphicsDevice;
		PlanarProjectUVShaders shaders;
		DynamicConstantBuffer cbuffer;

		public bool Enabled = false;

		public Vector2 minBounds;
		public Vector2 maxBounds;
		public PlaneAxis Axis;

		public Spread<GeometryModifierDelegate> parentModifiers;

		public void Dispose()
        {
			SafeDispose(ref cbuffer);
        }

		public ProjectUVPlanar(Direct3D11GraphicsDevice graphicsDevice, PlanarProjectUVShaders shaders)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
		}

        public void Apply(GeometryModifierContext modifierContext)
        {
			if (!Enabled)
				return;

			// Geometry without texture coordinates is left unchanged, and its parent modifiers are
			// skipped too.
			if(!modifierContext.geometryData.Description.EnableTexCoord)
            {
				return;
            }

			var engineData = modifierContext.geometryData;
			var graphicsContext = modifierContext.GraphicsContext;

			// Packed as (min.X, min.Y, max.X, max.Y). For example, min (0,0) and max (1,1) give
			// (0,0,1,1).
			var cb = new Vector4(minBounds.X, minBounds.Y, maxBounds.X, maxBounds.Y);
			graphicsContext.WriteConstantBuffer(cbuffer, ref cb);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

			graphicsContext.SetComputeState(shaders.CS(Axis));
			modifierContext.DispatchPerVertex(GeometryVertexAttributes.Position, GeometryVertexAttributes.Texcoord, null);

			parentModifiers.ApplyAll(modifierContext);
		}
    }
}
