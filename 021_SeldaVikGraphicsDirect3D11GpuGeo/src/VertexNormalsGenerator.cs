/*
 * Holds the graphics device, the vertex connection shaders and the normal computation shaders,
 * along with an Enabled flag and a list of parent modifiers. This is the same shape as the other
 * modifiers in this namespace.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class VertexNormalsGenerator
	{
		const int MaxConnectionCount = 8;
		Direct3D11GraphicsDevice graphicsDevice;
		BuildVertexConnectionShaders vertexConnectionShaders;
		GenerateVertexNormalsShaders vertexNormalShaders;

		public bool Enabled;

		public Spread<GeometryModifierDelegate> parentModifiers;

		/// <summary>
		/// Only the device is checked for null; the two shader sets are stored as given.
		/// </summary>
		public VertexNormalsGenerator(Direct3D11GraphicsDevice graphicsDevice, BuildVertexConnectionShaders vertexConnectionShaders,
			GenerateVertexNormalsShaders vertexNormalShaders)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			this.vertexConnectionShaders = vertexConnectionShaders;
			this.vertexNormalShaders = vertexNormalShaders;
		}

		public void Apply(GeometryModifierContext modifierContext)
		{
		}
	}
}
