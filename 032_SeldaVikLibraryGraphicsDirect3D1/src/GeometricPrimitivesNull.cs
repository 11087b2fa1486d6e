/*
 * Produces geometry from only a vertex count, an instance count and a primitive topology, through
 * Geometry.NullVertex on the Direct3D 11 device given at construction. Unlike the solid and quad
 * builders, it keeps no reference to the result and has nothing to dispose.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics.Geometry;
using System.ComponentModel.Composition;
using SeldaVik.Core.Maths;
using SharpDX;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter()]
	public class GeometricPrimitivesNull
	{
		private Direct3D11GraphicsDevice graphicsDevice;

		public GeometricPrimitivesNull(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata("flt.library.graphics.direct3d11.primitives.nullpoint", "NullVertex", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
		[Operator(false)]
		[Slicewise(false)]
		public Geometry NullPoint(int vertexCount = 1, int instanceCount = 1, PrimitiveTopology topology = PrimitiveTopology.PointList)
		{
			return Geometry.NullVertex(graphicsDevice, vertexCount, instanceCount, topology);
		}
	}
}
